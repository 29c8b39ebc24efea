namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Tag names of the class elements that the standard library adapters hold.
    /// </summary>
    public static class AttributeNames
    {
        /// <summary>
        /// "InterfaceClass"
        /// </summary>
        public const string InterfaceClass = "InterfaceClass";

        /// <summary>
        /// "RoleClass"
        /// </summary>
        public const string RoleClass = "RoleClass";
    }
}
