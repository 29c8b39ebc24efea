using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// Proposes names that are unique among the siblings of one tag, and tells whether a name is.
    /// </summary>
    public class UniqueNameService : IUniqueName
    {
        private bool _suspended;

        private UniqueNameService()
        {
        }

        public static UniqueNameService Register()
        {
            var service = new UniqueNameService();
            ServiceLocator.Register<IUniqueName>(service);
            return service;
        }

        public static void UnRegister() => ServiceLocator.UnRegister<IUniqueName>();

        public void Suspend() => _suspended = true;

        public void Resume() => _suspended = false;

        /// <summary>
        /// True when no sibling of the element with the same tag has the same name.
        /// </summary>
        public bool IsUniqueCAEXName(XElement element)
        {
            var name = element?.Attribute("Name")?.Value;
            return element?.Parent == null || !element.Parent.Elements(element.Name)
                .Any(e => e != element && e.Attribute("Name")?.Value == name);
        }

        public string UniqueCAEXName(XElement parent, string elementTagName) =>
            UniqueCAEXName(parent, elementTagName, elementTagName);

        /// <summary>
        /// The default name if no child of the tag has it, else the default name with the first
        /// free number appended ("Name_1", "Name_2", …). While suspended, the default name as it is.
        /// </summary>
        public string UniqueCAEXName(XElement parent, string elementTagName, string defaultName)
        {
            if (_suspended || parent == null)
                return defaultName;
            var names = parent.Elements(parent.Name.Namespace + elementTagName)
                .Select(e => e.Attribute("Name")?.Value).ToHashSet();
            var name = defaultName;
            for (int i = 1; names.Contains(name); i++)
                name = $"{defaultName}_{i}";
            return name;
        }
    }
}
