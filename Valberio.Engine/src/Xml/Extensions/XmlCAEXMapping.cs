using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// Resolves the references held by the elements of a MappingObject (AttributeNameMapping,
    /// InterfaceNameMapping, InterfaceIDMapping).
    /// </summary>
    public static class XmlCAEXMapping
    {
        /// <summary>
        /// Gets the element a mapping attribute refers to.
        /// </summary>
        /// <remarks>
        /// The MappingObject lies in a SupportedRoleClass or a RoleRequirements of a system unit
        /// (InternalElement or SystemUnitClass). Attributes named "SystemUnit..." refer to the
        /// system unit side: the system unit and its base classes. Attributes named "Role..." refer
        /// to the role side: the RoleRequirements itself (CAEX 3.0), then the referenced role class
        /// and its base classes.
        /// <list type="bullet">
        /// <item>RoleAttributeName / SystemUnitAttributeName: an Attribute with that name, or, for an
        /// interface attribute reference "InterfaceID/Attribute/...", the attribute inside that
        /// interface.</item>
        /// <item>RoleInterfaceName / SystemUnitInterfaceName: an ExternalInterface with that name.</item>
        /// <item>RoleInterfaceID / SystemUnitInterfaceID: the ExternalInterface with that ID.</item>
        /// </list>
        /// </remarks>
        /// <param name="reference">The mapping attribute.</param>
        /// <param name="nameReference">Optional value used instead of the attribute value, e.g. a
        /// new value not yet written.</param>
        /// <returns>The referenced element, or null if it cannot be found.</returns>
        internal static XElement ReferencedElementFromMapping(XAttribute reference, string nameReference = null)
        {
            var mapping = reference.Parent;
            var value = string.IsNullOrEmpty(nameReference) ? reference.Value : nameReference;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var attributeName = reference.Name.LocalName;
            var isRoleSide = attributeName.StartsWith("Role", StringComparison.Ordinal);
            var isSystemUnitSide = attributeName.StartsWith("SystemUnit", StringComparison.Ordinal);
            // The owner of the MappingObject: SupportedRoleClass or RoleRequirements.
            var roleOwner = mapping.Parent?.Parent;
            if (roleOwner == null || !(isRoleSide || isSystemUnitSide))
            {
                return null;
            }

            var scopes = isRoleSide ? RoleScopes(roleOwner) : SystemUnitScopes(roleOwner);

            switch (mapping.Name.LocalName)
            {
                case "AttributeNameMapping":
                    return AttributeFromMapping(mapping, value, scopes);

                case "InterfaceNameMapping":
                    return scopes.SelectMany(s => s.Elements(s.XName("ExternalInterface")))
                                 .FirstOrDefault(e => e.CAEXNameOfElement() == value);

                case "InterfaceIDMapping":
                    return InterfaceWithID(mapping, value, scopes);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The system unit that owns the role (the parent of the SupportedRoleClass or
        /// RoleRequirements) followed by its base classes.
        /// </summary>
        private static List<XElement> SystemUnitScopes(XElement roleOwner)
        {
            var scopes = new List<XElement>();
            var systemUnit = roleOwner.Parent;
            if (systemUnit == null)
            {
                return scopes;
            }

            scopes.Add(systemUnit);
            AddBaseClasses(systemUnit, scopes);
            return scopes;
        }

        /// <summary>
        /// The RoleRequirements itself (it holds the role's attributes and interfaces in CAEX 3.0),
        /// then the referenced role class and its base classes.
        /// </summary>
        private static List<XElement> RoleScopes(XElement roleOwner)
        {
            var scopes = new List<XElement>();
            if (roleOwner.IsRoleRequirement())
            {
                scopes.Add(roleOwner);
            }

            var roleClass = roleOwner.BaseClassElement();
            if (roleClass != null)
            {
                scopes.Add(roleClass);
                AddBaseClasses(roleClass, scopes);
            }

            return scopes;
        }

        private static void AddBaseClasses(XElement element, List<XElement> scopes)
        {
            for (var baseClass = element.BaseClassElement();
                 baseClass != null && !scopes.Contains(baseClass);
                 baseClass = baseClass.BaseClassElement())
            {
                scopes.Add(baseClass);
            }
        }

        private static XElement AttributeFromMapping(XElement mapping, string value, List<XElement> scopes)
        {
            var document = CAEXDocument.Document(mapping);
            var interfaceID = value.ExternalInterfaceIDInAttributeReference(document, out var isInterfaceAttributeReference);
            if (isInterfaceAttributeReference)
            {
                var externalInterface = InterfaceWithID(mapping, interfaceID, scopes);
                if (externalInterface == null)
                {
                    return null;
                }

                XElement current = externalInterface;
                foreach (var name in value.AttributePathInAttributeReference(document, out _))
                {
                    current = current.Elements(current.XName("Attribute")).FirstOrDefault(a => a.CAEXNameOfElement() == name);
                    if (current == null)
                    {
                        return null;
                    }
                }

                return current;
            }

            return scopes.SelectMany(s => s.Elements(s.XName("Attribute")))
                         .FirstOrDefault(a => a.CAEXNameOfElement() == value);
        }

        /// <summary>
        /// The ExternalInterface with the ID: searched below the scopes first, then in the whole
        /// document through the query service.
        /// </summary>
        private static XElement InterfaceWithID(XElement mapping, string id, List<XElement> scopes)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var local = scopes.SelectMany(s => s.Descendants(s.XName("ExternalInterface")))
                              .FirstOrDefault(e => e.CAEXIDOfElement() == id);
            if (local != null)
            {
                return local;
            }

            var document = CAEXDocument.Document(mapping);
            var found = document == null ? null : ServiceLocator.QueryService?.FindByID(document, id)?.Node;
            return found != null && found.IsExternalInterface() ? found : null;
        }
    }
}
