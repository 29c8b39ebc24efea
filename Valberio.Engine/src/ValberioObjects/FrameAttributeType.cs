using System.Xml.Linq;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// A frame attribute: a position (x, y, z) and a rotation (rx, ry, rz), each held in a
    /// sub-attribute of that name.
    /// </summary>
    public class FrameAttributeType : AttributeType
    {
        public FrameAttributeType(XElement attributeNode) : base(attributeNode)
        {
        }

        /// <summary>
        /// Writes the changed coordinate <paramref name="name"/> of <paramref name="frame"/> into
        /// the sub-attribute of that name, which is created when missing. Other names are ignored.
        /// </summary>
        internal void FramePropertyChanged(FrameValues frame, string name)
        {
            double? value = name switch
            {
                "x" => frame.X,
                "y" => frame.Y,
                "z" => frame.Z,
                "rx" => frame.Rx,
                "ry" => frame.Ry,
                "rz" => frame.Rz,
                _ => null
            };
            if (value == null)
                return;

            var coordinate = Attribute[name] ?? Attribute.Append(name);
            coordinate.SetDouble(value.Value);
        }
    }
}
