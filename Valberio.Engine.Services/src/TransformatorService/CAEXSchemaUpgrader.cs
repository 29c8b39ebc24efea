using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services.TransformatorService
{
    /// <summary>
    /// Completes a CAEX 3.0 document that <see cref="CAEXDocument.TransformToSchema"/> made from a
    /// CAEX 2.15 one: the writer headers become SourceDocumentInformation, the QuaviFen version a
    /// SuperiorStandardVersion, InternalElements, SystemUnitClasses and ExternalInterfaces get IDs,
    /// InternalLink partners and interface mappings refer to interface IDs, and the MappingObject of
    /// an InternalElement moves into its RoleRequirements.
    /// </summary>
    /// <remarks>
    /// The document is edited as XML, outside the change commands, while auto update and undo are
    /// off. References that cannot be resolved in the document (e.g. through an alias) are kept as
    /// they are.
    /// </remarks>
    public class CAEXSchemaUpgrader
    {
        internal const string QuaviFenVersionAttribute = "QuaviFenVersion";
        internal const string QuaviFenStandardName = "QuaviFen";

        /// <summary>
        /// The children of a 2.15 WriterHeader and the attributes of a 3.0 SourceDocumentInformation
        /// that hold the same information, in schema order.
        /// </summary>
        internal static readonly (string Writer, string Origin)[] WriterInformationNames =
        {
            ("WriterName", "OriginName"), ("WriterID", "OriginID"), ("WriterVendor", "OriginVendor"),
            ("WriterVendorURL", "OriginVendorURL"), ("WriterVersion", "OriginVersion"),
            ("WriterRelease", "OriginRelease"), ("LastWritingDateTime", "LastWritingDateTime"),
            ("WriterProjectTitle", "OriginProjectTitle"), ("WriterProjectID", "OriginProjectID")
        };

        /// <summary>
        /// The children of CAEXFile that follow its header elements.
        /// </summary>
        internal static readonly string[] FileContentNames =
            { "ExternalReference", "InstanceHierarchy", "InterfaceClassLib", "RoleClassLib", "SystemUnitClassLib", "AttributeTypeLib" };

        internal static readonly string[] PartnerAttributes = { "RefPartnerSideA", "RefPartnerSideB" };

        public void UpgradeToSchema30(CAEXDocument document)
        {
            var root = document?.XDocument.Root;
            if (root == null)
            {
                return;
            }

            UpgradeWriterInformation(root);
            var content = Content(root);

            // IDs come first: internal links and interface mappings are rewritten to them.
            foreach (var element in content.Where(e => e.IsElementWithMandatoryID() && string.IsNullOrEmpty(e.CAEXIDOfElement())))
            {
                element.SetAttributeValue("ID", CAEXObject.NewGUID);
            }

            var owners = ByID(content.Where(e => e.IsInternalElement() || e.IsSystemUnitClass()));
            foreach (var link in content.Where(e => e.IsInternalLink()))
            {
                foreach (var side in PartnerAttributes)
                {
                    var reference = link.Attribute(side)?.Value;
                    if (!reference.IsInterfaceReference())
                    {
                        continue;
                    }

                    var name = reference.ExternalInterfaceNameInInternalLinkReference(out _);
                    if (owners.TryGetValue(CAEXPathBuilder.InternalElementIDInInternalLinkReference(reference, out _), out var owner)
                        && owner.Elements(root.XName("ExternalInterface")).FirstOrDefault(i => i.CAEXNameOfElement() == name) is XElement partner)
                    {
                        link.SetAttributeValue(side, partner.CAEXIDOfElement());
                    }
                }
            }

            foreach (var internalElement in content.Where(e => e.IsInternalElement()))
            {
                UpgradeRoleRequirements(internalElement);
            }

            var classes = ClassesByPath(content);
            foreach (var mapping in content.Where(e => e.IsInterfaceNameMapping()))
            {
                var roleOwner = mapping.Parent?.Parent;
                mapping.Name = root.XName("InterfaceIDMapping");
                RenameReference(mapping, "SystemUnitInterfaceName", "SystemUnitInterfaceID", name => InterfaceID(SystemUnitScopes(roleOwner, classes), name));
                RenameReference(mapping, "RoleInterfaceName", "RoleInterfaceID", name => InterfaceID(RoleScopes(roleOwner, classes), name));
            }
        }

        /// <summary>
        /// The elements below the root that belong to the CAEX model, i.e. not to the free content of
        /// an AdditionalInformation.
        /// </summary>
        internal static List<XElement> Content(XElement root) =>
            root.Descendants().Where(e => !e.AncestorsAndSelf().Any(a => a.IsAdditionalInformation())).ToList();

        /// <summary>
        /// The elements with an ID, by ID; the first one wins for an ID used twice.
        /// </summary>
        internal static Dictionary<string, XElement> ByID(IEnumerable<XElement> elements) =>
            elements.Where(e => !string.IsNullOrEmpty(e.CAEXIDOfElement()))
                    .GroupBy(e => e.CAEXIDOfElement()).ToDictionary(g => g.Key, g => g.First());

        /// <summary>
        /// The libraries and classes of the document, by their path "Lib/Class/SubClass".
        /// </summary>
        internal static Dictionary<string, XElement> ClassesByPath(IEnumerable<XElement> content) =>
            content.Where(e => e.IsCAEXClass() && e.Ancestors().All(a => a.IsCAEXFile() || a.IsCAEXClass()))
                   .GroupBy(e => string.Join(CAEXPathBuilder.ObjectSeparator.ToString(), e.AncestorsAndSelf().Where(a => !a.IsCAEXFile()).Reverse().Select(a => a.CAEXNameOfElement())))
                   .ToDictionary(g => g.Key, g => g.First());

        /// <summary>
        /// Adds the children before the first child of the parent whose tag is one of the following
        /// names, or at the end.
        /// </summary>
        internal static void InsertBefore(XElement parent, IEnumerable<XElement> children, params string[] followingNames)
        {
            var following = parent.Elements().FirstOrDefault(e => followingNames.Contains(e.Name.LocalName));
            if (following != null)
            {
                following.AddBeforeSelf(children);
            }
            else
            {
                parent.Add(children);
            }
        }

        /// <summary>
        /// Replaces the mapping attribute by the one of the other schema, its value converted; a value
        /// that cannot be converted is kept.
        /// </summary>
        internal static void RenameReference(XElement mapping, string oldName, string newName, Func<string, string> convert)
        {
            var attribute = mapping.Attribute(oldName);
            if (attribute == null)
            {
                return;
            }

            attribute.Remove();
            mapping.SetAttributeValue(newName, convert(attribute.Value) ?? attribute.Value);
        }

        /// <summary>
        /// The name of the role class or class at the path: the last part of the path.
        /// </summary>
        internal static string ClassName(string path, CAEXDocument.CAEXSchema schema) => CAEXPathBuilder.PathNameArray(path, schema).LastOrDefault() ?? "";

        private static void UpgradeWriterInformation(XElement root)
        {
            var header = new List<XElement>();
            var sources = new List<XElement>();
            foreach (var information in root.Elements(root.XName("AdditionalInformation")).ToList())
            {
                if (information.Attribute(QuaviFenVersionAttribute) is XAttribute version)
                {
                    header.Add(new XElement(root.XName("SuperiorStandardVersion"), QuaviFenStandardName + " " + version.Value.Trim()));
                    version.Remove();
                }

                foreach (var writerHeader in information.Elements(root.XName("WriterHeader")).ToList())
                {
                    sources.Add(new XElement(root.XName("SourceDocumentInformation"),
                        WriterInformationNames.Where(n => writerHeader.Element(root.XName(n.Writer)) != null)
                                              .Select(n => new XAttribute(n.Origin, writerHeader.Element(root.XName(n.Writer)).Value))));
                    writerHeader.Remove();
                }

                if (!information.HasAttributes && !information.HasElements && string.IsNullOrWhiteSpace(information.Value))
                {
                    information.Remove();
                }
            }

            InsertBefore(root, header.Concat(sources), FileContentNames);
        }

        /// <summary>
        /// Attributes and interfaces of the RoleRequirements qualified by the name of another
        /// supported role class ("Motor.Power") go to a RoleRequirements of that role class under
        /// their plain name; the MappingObject of the InternalElement moves into its RoleRequirements,
        /// or, without one, into a SupportedRoleClass that has none.
        /// </summary>
        private static void UpgradeRoleRequirements(XElement internalElement)
        {
            var requirements = internalElement.Element(internalElement.XName("RoleRequirements"));
            if (requirements != null)
            {
                var rolePath = requirements.Attribute("RefBaseRoleClassPath")?.Value;
                foreach (var supported in internalElement.Elements(internalElement.XName("SupportedRoleClass")))
                {
                    var path = supported.Attribute("RefRoleClassPath")?.Value;
                    var prefix = ClassName(path, CAEXDocument.CAEXSchema.CAEX2_15) + CAEXPathBuilder.ObjectNameSeparator;
                    var qualified = requirements.Elements().Where(e => (e.IsAttribute() || e.IsExternalInterface())
                        && e.CAEXNameOfElement().StartsWith(prefix, StringComparison.Ordinal) && e.CAEXNameOfElement().Length > prefix.Length).ToList();
                    if (string.IsNullOrEmpty(path) || path == rolePath || qualified.Count == 0)
                    {
                        continue;
                    }

                    qualified.ForEach(e => e.Remove());
                    qualified.ForEach(e => e.SetAttributeValue("Name", e.CAEXNameOfElement().Substring(prefix.Length)));
                    internalElement.Elements(internalElement.XName("RoleRequirements")).Last().AddAfterSelf(
                        new XElement(internalElement.XName("RoleRequirements"), new XAttribute("RefBaseRoleClassPath", path), qualified));
                }
            }

            var mapping = internalElement.Element(internalElement.XName("MappingObject"));
            if (mapping != null)
            {
                mapping.Remove();
                (requirements ?? internalElement.Elements(internalElement.XName("SupportedRoleClass"))
                    .FirstOrDefault(s => s.Element(s.XName("MappingObject")) == null))?.Add(mapping);
            }
        }

        /// <summary>
        /// The system unit that owns the role (parent of the SupportedRoleClass or RoleRequirements)
        /// and its base classes.
        /// </summary>
        private static List<XElement> SystemUnitScopes(XElement roleOwner, Dictionary<string, XElement> classes)
        {
            var scopes = new List<XElement>();
            var systemUnit = roleOwner?.Parent;
            if (systemUnit != null)
            {
                scopes.Add(systemUnit);
                AddBaseClasses(scopes, classes);
            }

            return scopes;
        }

        /// <summary>
        /// The RoleRequirements itself, then the role class and its base classes.
        /// </summary>
        private static List<XElement> RoleScopes(XElement roleOwner, Dictionary<string, XElement> classes)
        {
            var scopes = new List<XElement>();
            if (roleOwner == null)
            {
                return scopes;
            }

            if (roleOwner.IsRoleRequirement())
            {
                scopes.Add(roleOwner);
            }

            if (classes.TryGetValue(roleOwner.Attribute("RefBaseRoleClassPath")?.Value ?? roleOwner.Attribute("RefRoleClassPath")?.Value ?? "", out var roleClass))
            {
                scopes.Add(roleClass);
                AddBaseClasses(scopes, classes);
            }

            return scopes;
        }

        private static void AddBaseClasses(List<XElement> scopes, Dictionary<string, XElement> classes)
        {
            var current = scopes.Last();
            while (classes.TryGetValue(current.Attribute(current.IsInternalElement() ? "RefBaseSystemUnitPath" : "RefBaseClassPath")?.Value ?? "", out var baseClass)
                   && !scopes.Contains(baseClass))
            {
                scopes.Add(baseClass);
                current = baseClass;
            }
        }

        private static string InterfaceID(List<XElement> scopes, string name) =>
            scopes.SelectMany(s => s.Elements(s.XName("ExternalInterface"))).FirstOrDefault(i => i.CAEXNameOfElement() == name)?.CAEXIDOfElement();
    }
}
