using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using static Valberio.Engine.Services.TransformatorService.CAEXSchemaUpgrader;

namespace Valberio.Engine.Services.TransformatorService
{
    /// <summary>
    /// Completes a CAEX 2.15 document that <see cref="CAEXDocument.TransformToSchema"/> made from a
    /// CAEX 3.0 one: SourceDocumentInformation becomes writer headers and the QuaviFen
    /// SuperiorStandardVersion the QuaviFenVersion of an AdditionalInformation, InternalLink
    /// partners become "ID:InterfaceName", InterfaceIDMapping becomes InterfaceNameMapping, the
    /// RoleRequirements of an InternalElement are joined into one and their MappingObject moves to the
    /// InternalElement, and what CAEX 2.15 does not know is removed: the AttributeTypeLib,
    /// RefAttributeType, SourceObjectInformation and nested interfaces.
    /// </summary>
    /// <remarks>
    /// The document is edited as XML, outside the change commands, while auto update and undo are
    /// off. References that cannot be resolved in the document are kept as they are.
    /// </remarks>
    public class CAEXSchemaDowngrader
    {
        public void DowngradeToSchema215(CAEXDocument document)
        {
            var root = document?.XDocument.Root;
            if (root == null)
            {
                return;
            }

            DowngradeWriterInformation(root);
            var content = Content(root);

            var interfaces = ByID(content.Where(e => e.IsExternalInterface()));
            foreach (var link in content.Where(e => e.IsInternalLink()))
            {
                foreach (var side in PartnerAttributes)
                {
                    var reference = link.Attribute(side)?.Value ?? "";
                    var owner = interfaces.TryGetValue(reference, out var partner)
                        ? partner.Ancestors().FirstOrDefault(a => a.IsInternalElement() || a.IsSystemUnitClass())
                        : null;
                    if (!string.IsNullOrEmpty(owner?.CAEXIDOfElement()))
                    {
                        link.SetAttributeValue(side, owner.CAEXIDOfElement() + CAEXPathBuilder.InterfaceSeparator + partner.CAEXNameOfElement());
                    }
                }
            }

            Func<string, string> interfaceName = id => interfaces.TryGetValue(id, out var i) ? i.CAEXNameOfElement() : null;
            foreach (var mapping in content.Where(e => e.IsInterfaceIDMapping()))
            {
                mapping.Name = root.XName("InterfaceNameMapping");
                RenameReference(mapping, "SystemUnitInterfaceID", "SystemUnitInterfaceName", interfaceName);
                RenameReference(mapping, "RoleInterfaceID", "RoleInterfaceName", interfaceName);
            }

            foreach (var internalElement in content.Where(e => e.IsInternalElement()))
            {
                DowngradeRoleRequirements(internalElement);
            }

            // An attribute keeps the data type and unit of its attribute type when it states none.
            var classes = ClassesByPath(content);
            foreach (var attribute in content.Where(e => e.IsAttribute() && e.Attribute("RefAttributeType") != null))
            {
                if (classes.TryGetValue(attribute.Attribute("RefAttributeType").Value, out var attributeType) && attributeType.IsAttributeType())
                {
                    foreach (var name in new[] { "AttributeDataType", "Unit" }.Where(n => attribute.Attribute(n) == null && attributeType.Attribute(n) != null))
                    {
                        attribute.SetAttributeValue(name, attributeType.Attribute(name).Value);
                    }
                }

                attribute.Attribute("RefAttributeType").Remove();
            }

            content.Where(e => e.IsAttributeTypeLib() || e.Name.LocalName == "SourceObjectInformation"
                || (e.IsExternalInterface() && (e.Parent.IsExternalInterface() || e.Parent.IsInterfaceClass()))).Remove();
        }

        private static void DowngradeWriterInformation(XElement root)
        {
            var information = new List<XElement>();
            foreach (var standard in root.Elements(root.XName("SuperiorStandardVersion")).ToList())
            {
                var text = standard.Value.Trim();
                if (text.StartsWith(QuaviFenStandardName, StringComparison.Ordinal))
                {
                    information.Add(new XElement(root.XName("AdditionalInformation"),
                        new XAttribute(QuaviFenVersionAttribute, text.Substring(QuaviFenStandardName.Length).Trim())));
                }

                standard.Remove();
            }

            foreach (var source in root.Elements(root.XName("SourceDocumentInformation")).ToList())
            {
                information.Add(new XElement(root.XName("AdditionalInformation"), new XElement(root.XName("WriterHeader"),
                    WriterInformationNames.Where(n => source.Attribute(n.Origin) != null)
                                          .Select(n => new XElement(root.XName(n.Writer), source.Attribute(n.Origin).Value)))));
                source.Remove();
            }

            InsertBefore(root, information, FileContentNames.Prepend("SourceObjectInformation").ToArray());
        }

        /// <summary>
        /// Further RoleRequirements are joined into the first: their attributes and interfaces are
        /// qualified by the name of their role class ("Motor.Power"), the role class becomes a
        /// SupportedRoleClass and their MappingObject goes to that SupportedRoleClass when it has
        /// none. The MappingObject of the first RoleRequirements moves to the InternalElement.
        /// </summary>
        private static void DowngradeRoleRequirements(XElement internalElement)
        {
            var requirements = internalElement.Elements(internalElement.XName("RoleRequirements")).ToList();
            if (requirements.Count == 0)
            {
                return;
            }

            var first = requirements[0];
            foreach (var further in requirements.Skip(1))
            {
                var path = further.Attribute("RefBaseRoleClassPath")?.Value ?? "";
                var prefix = ClassName(path, CAEXDocument.CAEXSchema.CAEX3_0) + CAEXPathBuilder.ObjectNameSeparator;
                var qualified = further.Elements().Where(e => e.IsAttribute() || e.IsExternalInterface()).ToList();
                qualified.ForEach(e => e.Remove());
                qualified.ForEach(e => e.SetAttributeValue("Name", prefix + e.CAEXNameOfElement()));
                InsertBefore(first, qualified.Where(e => e.IsAttribute()), "ExternalInterface", "MappingObject");
                InsertBefore(first, qualified.Where(e => e.IsExternalInterface()), "MappingObject");

                var supported = internalElement.Elements(internalElement.XName("SupportedRoleClass"))
                                               .FirstOrDefault(s => s.Attribute("RefRoleClassPath")?.Value == path);
                if (supported == null)
                {
                    supported = new XElement(internalElement.XName("SupportedRoleClass"), new XAttribute("RefRoleClassPath", path));
                    InsertBefore(internalElement, new[] { supported }, "InternalLink", "RoleRequirements");
                }

                if (further.Element(further.XName("MappingObject")) is XElement furtherMapping && supported.Element(supported.XName("MappingObject")) == null)
                {
                    furtherMapping.Remove();
                    supported.Add(furtherMapping);
                }

                further.Remove();
            }

            if (first.Element(first.XName("MappingObject")) is XElement mapping)
            {
                mapping.Remove();
                first.AddAfterSelf(mapping);
            }
        }
    }
}
