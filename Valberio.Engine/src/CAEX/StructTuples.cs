/*
 * Two mutable value types each pair a string name with a value: one holds any object, the other a
 * string.
 */
namespace Valberio.Engine.CAEX
{
    public struct NameObjectTuple
    {
        public string Name;
        /// <summary>
        /// A value type assigned here is boxed.
        /// </summary>
        public object Value;

        public NameObjectTuple(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public struct NameValueTuple
    {
        public string Name;
        public string Value;

        public NameValueTuple(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
