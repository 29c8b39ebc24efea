using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// CAEX helpers on <see cref="XElement"/>: names, IDs and paths of elements, child element
    /// values, tree relations, inheritance (overridden elements) and ID references.
    /// </summary>
    public static class XElementExtensions
    {
        #region Child element values

        /// <summary>
        /// Gets the text of the first child element with the given name.
        /// </summary>
        /// <param name="element">The owner element; may be null.</param>
        /// <param name="childName">The name of the child element.</param>
        /// <returns>The text, or null when the owner or the child does not exist.</returns>
        public static string GetStringValue(this XElement element, XName childName)
        {
            return element?.Element(childName)?.Value;
        }

        /// <summary>
        /// Sets the text of the first child element with the given name. A missing child is added,
        /// a null or empty value removes the child. Every change goes through the CAEX commands,
        /// so it is recorded and announced.
        /// </summary>
        /// <param name="element">The owner element.</param>
        /// <param name="childName">The name of the child element.</param>
        /// <param name="value">The new text.</param>
        public static void SetStringValue(this XElement element, XName childName, string value)
        {
            var child = element.Element(childName);
            if (string.IsNullOrEmpty(value))
            {
                if (child != null)
                {
                    RemoveCmd.RemoveElement(child);
                }

                return;
            }

            if (child == null)
            {
                AddNewCmd.AddNewElement(element, childName, value);
            }
            else if (child.Value != value)
            {
                SetElementValueCmd.SetValue(child, value);
            }
        }

        #endregion

        #region Name, ID and path

        /// <summary>
        /// Gets the CAEX name of the element: the value of its Name attribute.
        /// </summary>
        /// <returns>The name, or an empty string when the element is null or has no Name.</returns>
        public static string CAEXNameOfElement(this XElement element)
        {
            return element?.Attribute("Name")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Gets the CAEX ID of the element: the value of its ID attribute.
        /// </summary>
        /// <returns>The ID, or an empty string when the element is null or has no ID.</returns>
        public static string CAEXIDOfElement(this XElement element)
        {
            return element?.Attribute("ID")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Gets the CAEX path of the element: the names from its library down to the element,
        /// separated by '/', e.g. "SystemUnitClassLib/Robot/Arm" or "Plant/Robot1/Length". Ancestors
        /// without a name (e.g. RoleRequirements) are skipped. In CAEX 3.0 names containing a
        /// separator are enclosed in brackets (see <see cref="CAEXPathBuilder.PathNameArray(string, CAEXDocument.CAEXSchema, bool)"/>).
        /// </summary>
        /// <returns>The path, or an empty string when the element is null or has no name.</returns>
        public static string CAEXPath(this XElement element)
        {
            if (element == null || string.IsNullOrEmpty(element.CAEXNameOfElement()))
            {
                return string.Empty;
            }

            var schema = element.CAEXSchema();
            var names = element.AncestorsAndSelf()
                               .TakeWhile(e => !e.IsCAEXFile())
                               .Select(e => e.CAEXNameOfElement())
                               .Where(name => !string.IsNullOrEmpty(name))
                               .Reverse()
                               .Select(name => CAEXPathBuilder.PathPartOfName(name, schema));

            return string.Join(CAEXPathBuilder.ObjectSeparator.ToString(), names);
        }

        /// <summary>
        /// Gets the full XML path of the element from the document root, in XPath form without
        /// namespaces, e.g. "/CAEXFile/InstanceHierarchy[@Name='Plant']/InternalElement[@Name='Robot1']".
        /// Elements without a name get a position index when siblings share their tag, e.g.
        /// "/CAEXFile/SourceDocumentInformation[2]".
        /// </summary>
        /// <returns>The path, or an empty string for null.</returns>
        public static string GetFullNodePath(this XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            foreach (var node in element.AncestorsAndSelf().Reverse())
            {
                builder.Append('/').Append(node.Name.LocalName);
                var name = node.Attribute("Name")?.Value;
                if (name != null)
                {
                    builder.Append("[@Name=").Append(XPathLiteral(name)).Append(']');
                }
                else if (node.Parent != null)
                {
                    var sameTag = node.Parent.Elements(node.Name).ToList();
                    if (sameTag.Count > 1)
                    {
                        builder.Append('[').Append(sameTag.IndexOf(node) + 1).Append(']');
                    }
                }
            }

            return builder.ToString();
        }

        #endregion

        #region Tree relations

        /// <summary>
        /// Tells whether the element lies below <paramref name="root"/> in the XML tree.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="root">The possible ancestor.</param>
        /// <param name="includeSelf">true to count the root itself as its own descendant.</param>
        /// <returns>false when either element is null.</returns>
        public static bool IsDescendant(this XElement element, XElement root, bool includeSelf = false)
        {
            if (element == null || root == null)
            {
                return false;
            }

            if (ReferenceEquals(element, root))
            {
                return includeSelf;
            }

            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (ReferenceEquals(parent, root))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Reference kinds

        /// <summary>
        /// Tells whether the element carries an ID: a kind with a mandatory ID (ExternalInterface,
        /// InternalElement, SystemUnitClass) or any element with an ID attribute.
        /// </summary>
        internal static bool IsElementWithID(this XElement element)
        {
            return element != null && (element.IsElementWithMandatoryID() || element.Attribute("ID") != null);
        }

        /// <summary>
        /// Tells whether the element refers to another element by name (overriding elements,
        /// name mappings, CAEX 2.15 InternalLinks, attribute mirrors); see
        /// <see cref="XmlCAEXSchema.NameReferenceAttributes"/> for the attributes that hold the names.
        /// </summary>
        internal static bool IsElementWithNameReference(this XElement element)
        {
            return element != null && element.IsElementWithNameAndIDReference();
        }

        /// <summary>
        /// Gets the ID references of an InternalLink: for each present partner attribute
        /// (RefPartnerSideA, RefPartnerSideB) its name and the referenced ID. In CAEX 2.15
        /// ("IE-ID:InterfaceName") the ID is the element ID before ':', in CAEX 3.0 the value is the
        /// interface ID itself.
        /// </summary>
        /// <returns>Empty for elements that are no InternalLink.</returns>
        internal static IEnumerable<(string attributeName, string id)> IDReferencesInInternalLink(this XElement element)
        {
            if (element == null || !element.IsInternalLink())
            {
                yield break;
            }

            foreach (var attributeName in new[] { "RefPartnerSideA", "RefPartnerSideB" })
            {
                var value = element.Attribute(attributeName)?.Value;
                if (value == null)
                {
                    continue;
                }

                yield return (attributeName, CAEXPathBuilder.InternalElementIDInInternalLinkReference(value, out _));
            }
        }

        /// <summary>
        /// Gets the ID references of an InterfaceIDMapping: for each present attribute
        /// (RoleInterfaceID, SystemUnitInterfaceID) its name and the referenced interface ID.
        /// </summary>
        /// <returns>Empty for elements that are no InterfaceIDMapping.</returns>
        internal static IEnumerable<(string attributeName, string id)> IDReferenceInMapping(this XElement element)
        {
            if (element == null || !element.IsInterfaceIDMapping())
            {
                yield break;
            }

            foreach (var attributeName in new[] { "RoleInterfaceID", "SystemUnitInterfaceID" })
            {
                var value = element.Attribute(attributeName)?.Value;
                if (value == null)
                {
                    continue;
                }

                yield return (attributeName, value);
            }
        }

        #endregion

        #region Inheritance

        /// <summary>
        /// Tells whether the element overrides an inherited element: an element of the same tag and
        /// name exists in a base class of its owner (see <see cref="OverriddenElements"/>). An
        /// override with ChangeMode "delete" removes the inherited element.
        /// </summary>
        internal static bool IsOverridden(this XElement element)
        {
            return element?.Parent != null && element.OverriddenElements(element.CAEXNameOfElement()).Any();
        }

        /// <summary>
        /// Gets the inherited elements that the element overrides when it carries the given name:
        /// the elements with the same tag and that name which belong to the base classes of the
        /// element's owner (RefBaseClassPath, RefBaseSystemUnitPath, RefAttributeType,
        /// RefBaseRoleClassPath, followed transitively) or to the elements the owner itself
        /// overrides. The nearest come first.
        /// </summary>
        /// <param name="element">The (possibly) overriding element.</param>
        /// <param name="name">The name to look for, e.g. the element's current or a new name.</param>
        internal static IEnumerable<XElement> OverriddenElements(this XElement element, string name)
        {
            if (element?.Parent == null || string.IsNullOrEmpty(name))
            {
                return Enumerable.Empty<XElement>();
            }

            // The owners are distinct and never the element's own parent, so each child is found once.
            return InheritedOwners(element.Parent)
                   .SelectMany(inheritedOwner => inheritedOwner.Elements(element.Name))
                   .Where(child => child.CAEXNameOfElement() == name)
                   .ToList();
        }

        /// <summary>
        /// Gets the element the given element inherits from: the class, role class or attribute
        /// type named by its RefBaseClassPath, RefBaseSystemUnitPath, RefAttributeType,
        /// RefBaseRoleClassPath or RefRoleClassPath. A mirror's master is no base class.
        /// </summary>
        /// <returns>The base element, or null if there is none or it cannot be found.</returns>
        internal static XElement BaseClassElement(this XElement element)
        {
            if (element == null)
            {
                return null;
            }

            string attributeName;
            switch (element.Name.LocalName)
            {
                case "InternalElement":
                    if (element.IsIEMirror()) return null;
                    attributeName = "RefBaseSystemUnitPath";
                    break;
                case "ExternalInterface":
                    if (element.IsICMirror()) return null;
                    attributeName = "RefBaseClassPath";
                    break;
                case "SystemUnitClass":
                case "RoleClass":
                case "InterfaceClass":
                    attributeName = "RefBaseClassPath";
                    break;
                case "Attribute":
                    if (element.IsAttributeMirror()) return null;
                    attributeName = "RefAttributeType";
                    break;
                case "AttributeType":
                    attributeName = "RefAttributeType";
                    break;
                case "RoleRequirements":
                    attributeName = "RefBaseRoleClassPath";
                    break;
                case "SupportedRoleClass":
                    attributeName = "RefRoleClassPath";
                    break;
                default:
                    return null;
            }

            var path = element.Attribute(attributeName)?.Value;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // A class may name its enclosing class by its name alone.
            var parent = element.Parent;
            if (parent != null && parent.IsCAEXClass(false) && parent.CAEXNameOfElement() == path)
            {
                return parent;
            }

            var found = ElementFromPath(element, path);
            return ReferenceEquals(found, element) ? null : found;
        }

        /// <summary>
        /// Finds the element a CAEX path refers to. A path without alias is followed name by name
        /// from the CAEXFile of the element's own tree; a path with alias is resolved through the
        /// query service in the external document.
        /// </summary>
        private static XElement ElementFromPath(XElement context, string path)
        {
            if (context == null || string.IsNullOrEmpty(path))
            {
                return null;
            }

            var schema = context.CAEXSchema();
            if (path.IsReferenceWithAlias(schema))
            {
                var document = CAEXDocument.Document(context);
                return document == null ? null : ServiceLocator.QueryService?.FindByPath(document, path, true)?.Node;
            }

            var root = context.Document?.Root ?? context.AncestorsAndSelf().Last();
            if (!root.IsCAEXFile())
            {
                return null;
            }

            var current = root;
            foreach (var name in CAEXPathBuilder.PathNameArray(path, schema, false))
            {
                current = current.Elements().FirstOrDefault(e => e.Attribute("Name")?.Value == name);
                if (current == null)
                {
                    return null;
                }
            }

            return ReferenceEquals(current, root) ? null : current;
        }

        /// <summary>
        /// The elements whose children the owner inherits: its base classes (transitively) and, if
        /// the owner overrides inherited elements itself, those elements and their base classes.
        /// </summary>
        private static List<XElement> InheritedOwners(XElement owner)
        {
            var result = new List<XElement>();
            var seen = new HashSet<XElement> { owner };

            AddBaseClasses(owner, seen, result);

            var ownerName = owner.CAEXNameOfElement();
            // Only instance-like elements (InternalElement, ExternalInterface, Attribute) override
            // inherited elements; a nested class is a derived class, not an override.
            if (owner.Parent != null && !string.IsNullOrEmpty(ownerName) &&
                (owner.IsInternalElement() || owner.IsExternalInterface() || owner.IsBasicAttribute()))
            {
                foreach (var parentOwner in InheritedOwners(owner.Parent))
                {
                    foreach (var overridden in parentOwner.Elements(owner.Name))
                    {
                        if (overridden.CAEXNameOfElement() == ownerName && seen.Add(overridden))
                        {
                            result.Add(overridden);
                            AddBaseClasses(overridden, seen, result);
                        }
                    }
                }
            }

            return result;
        }

        private static void AddBaseClasses(XElement element, HashSet<XElement> seen, List<XElement> result)
        {
            for (var baseClass = element.BaseClassElement(); baseClass != null && seen.Add(baseClass); baseClass = baseClass.BaseClassElement())
            {
                result.Add(baseClass);
            }
        }

        #endregion

        private static string XPathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }

            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }

            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
