using System.Linq;
using System;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.Schema;
using Valberio.Engine;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.ValberioObjects;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// Xml helper functions to resolve CAEX specific operations.
    /// </summary>
    public static class XmlCAEXSchema
    {
        /// <summary>
        /// Gets the CAEX document from the xml node.
        /// </summary>
        /// <param name="element">The xml node.</param>
        /// <returns>The CAEX Document, or null if not found.</returns>
        internal static CAEXDocument CaexDocument(this XNode element)
            => CAEXDocument.Document(element);

        /// <summary>
        /// Gets the schema version of the Xml node.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        /// <returns></returns>
        internal static CAEXDocument.CAEXSchema CAEXSchema(this XElement xmlNode)
        {
            // Only the 2.15 schema manager maps to CAEX 2.15; every other manager, including any
            // future one, is treated as CAEX 3.0.
            if (xmlNode.SchemaManager() != VALBERIOSchemaManager2_15.Instance)
            {
                return CAEXDocument.CAEXSchema.CAEX3_0;
            }

            return CAEXDocument.CAEXSchema.CAEX2_15;
        }

        /// <summary>
        /// Gets the id from the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="referenceValue">The reference value.</param>
        /// <returns></returns>
        internal static string IDFromReference(this XElement reference, string attributeName, string referenceValue = null)
        {
            // An explicit referenceValue wins over the stored attribute, so callers can resolve a
            // value not yet written. A missing attribute yields an empty string rather than null.
            referenceValue ??= reference.Attribute(attributeName)?.Value ?? "";

            // Only under CAEX 2.15 does an InternalLink partner reference embed the interface ID
            // inside a path. The ID is cut out of it and normalized. Under 3.0 the raw value is
            // returned unchanged.
            if (reference.IsInternalLink() && reference.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return CAEXPathBuilder.InternalElementIDInInternalLinkReference(referenceValue, out _).NormalizedGUID();
            }
            // RefAttributeType on a basic Attribute may be an attribute reference that carries an
            // instance ID, and that ID is extracted against the owning document.
            if (reference.IsBasicAttribute() && (attributeName == "RefAttributeType"))
            {
                return CAEXPathBuilder.InstanceIDInAttributeReference(referenceValue, reference.CaexDocument(), out _);
            }
            else if (reference.IsAttributeNameMapping() && (attributeName == "SystemUnitAttributeName" || attributeName == "RoleAttributeName"))
            {
                return CAEXPathBuilder.ExternalInterfaceIDInAttributeReference(referenceValue, reference.CaexDocument(), out _);
            }

            // Every other case returns the reference value unchanged, which may be an empty
            // string.
            return referenceValue;
        }

        /// <summary>
        /// Gets the names of the node's attributes contains IDREF.
        /// </summary>
        /// <param name="xmlNode">The a xml node.</param>
        /// <returns></returns>
        internal static string[] IDReferenceAttributes(this XElement xmlNode)
        {
            // This lists the attributes that may carry an ID. Whether a value really resolves is
            // decided elsewhere, for example by the mirror checks.
            switch (xmlNode.Name.LocalName)
            {
                case "InternalElement":
                    return new string[] { "RefBaseSystemUnitPath" };

                case "InterfaceIDMapping":
                    return new string[] { "RoleInterfaceID", "SystemUnitInterfaceID" };

                case "InternalLink":
                    return new string[] { "RefPartnerSideA", "RefPartnerSideB" };

                case "AttributeNameMapping":
                    return new string[] { "RoleAttributeName", "SystemUnitAttributeName" };

                case "ExternalInterface":
                    return new string[] { "RefBaseClassPath" };

                case "Attribute":
                    return new string[] { "RefAttributeType" };
            }

            // Unknown elements get a shared empty array, so callers can iterate without a null
            // check.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Determines whether the specified element is AdditionalInformation.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAdditionalInformation(this XElement element)
        {
            return element.Name.LocalName == "AdditionalInformation";
        }

        /// <summary>
        /// Determines whether the specified element is an attribute or an attribute type.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAttributeOrType(this XElement element)
        {
            var elementName = element.Name.LocalName;
            return elementName == "Attribute" || elementName == "AttributeType";
        }

        /// <summary>
        /// Determines whether the specified element is an attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAttribute(this XElement element)
        {
            return element.Name.LocalName == "Attribute";
        }

        /// <summary>
        /// Determines whether the specified element is the mirror of some attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAttributeMirror(this XElement element)
        {
            // An Attribute counts as a mirror only when its master ID resolves to an attribute in
            // the same document; a non-empty but unresolvable ID gives false.
            var referenceID = XmlCAEXAttributes.AttributeMasterID(element);
            return CAEXPathBuilder.IsValidAttributeReferenceID(referenceID, CAEXDocument.Document(element));
        }

        /// <summary>
        /// Determines whether the specified element is AttributeNameMapping
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAttributeNameMapping(this XElement element)
        {
            return element.Name.LocalName == "AttributeNameMapping";
        }

        /// <summary>
        /// Determines whether the attribute's name is RefAttributeType
        /// </summary>
        /// <param name="a">Attribute</param>
        internal static bool IsAttributeReference(this XAttribute a)
        {
            return a.Name.LocalName == "RefAttributeType";
        }

        /// <summary>
        /// Determines whether the specified element is an AttributeType.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsAttributeType(this XElement element)
        {
            return element.Name.LocalName == "AttributeType";
        }

        /// <summary>
        /// Determines whether the specified element is an AttributeTypeLib.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsAttributeTypeLib(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "AttributeTypeLib";
        }

        /// <summary>
        /// Determines whether the specified element is an basic attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsBasicAttribute(this XElement element)
        {
            return element.Name.LocalName == "Attribute";
        }

        /// <summary>
        /// Determines whether the specified element is an CAEXClass.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="includeLibraryType">if set to <c>true</c> [include library type].</param>
        internal static bool IsCAEXClass(this XElement element, bool includeLibraryType = true)
        {
            // A library counts as a class only while includeLibraryType is true. The other kinds
            // always count.
            return element.IsRoleClass()
                || (includeLibraryType && element.IsLibrary())
                || element.IsInterfaceClass()
                || element.IsSystemUnitClass()
                || element.IsAttributeType()
                ;
        }

        /// <summary>
        /// Determines whether the specified element is the CAEXFile root.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsCAEXFile(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "CAEXFile";
        }

        /// <summary>
        /// Determines whether the element has a direct reference (InterfaceClass, RoleClass or SystemUnitClass) to the specified base class.
        /// Doesn't handle InstanceHierarchy libraries.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="baseClass">The base class.</param>
        internal static bool IsDirectReferenceToBaseClass(this XElement node, CAEXObject baseClass)
        {
            // The node must be a direct child of baseClass's node, and its reference must equal
            // the base class's plain Name, not a full path. AttributeType compares
            // RefAttributeType; every other element kind gives false.
            return baseClass != null && node.Parent == baseClass.Node &&
                   ((node.Name.LocalName == "RoleClass" ||
                     node.Name.LocalName == "InterfaceClass" ||
                     node.Name.LocalName == "SystemUnitClass")
                    ? node.Attribute("RefBaseClassPath")?.Value == baseClass.Name
                    : node.Name.LocalName == "AttributeType" &&
                      node.Attribute("RefAttributeType")?.Value == baseClass.Name);
        }

        /// <summary>
        /// Determines whether the specified element node is an element with a mandatory unique ID.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if the specified node is ExternalInterface, InternalElement, or SystemUnitClass; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsElementWithMandatoryID(this XElement node)
        {
            // Only these three kinds are reported; InternalLink and Attribute are not, even though
            // they can hold IDs.
            return
                node.Name.LocalName == "ExternalInterface" ||
                node.Name.LocalName == "InternalElement" ||
                node.Name.LocalName == "SystemUnitClass";
        }

        /// <summary>
        /// Determines whether the specified element is deterministic within the CAEXFile context. 
        /// Only InternalElements, InternalLinks, ExternalInterfaces and Attributes can have a "Name" referencing attribute.
        /// All other elements (e.g., Roles, Interfaces, SystemUnits) exist or are instantiated independent of the "Name".
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal static bool IsElementWithIDReference(this XElement node)
        {
            switch (node.Name.LocalName)
            {
                // The when-guards make a case match only for real mirrors, meaning the master ID
                // resolves in the document. InternalLink and InterfaceIDMapping always match.
                case "InternalElement" when node.IsIEMirror():
                case "InternalLink":
                case "ExternalInterface" when node.IsICMirror():
                case "Attribute" when node.IsAttributeMirror():
                case "InterfaceIDMapping":
                // Passing an empty ID accepts any valid interface attribute reference, whatever ID
                // it holds.
                case "AttributeNameMapping" when node.IsInterfaceAttributeReferenceWithID(""):
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified element is within the CAEXFile context. 
        /// Only InternalElements, InternalLinks, ExternalInterfaces and Attributes can have a "Name" referencing attribute.
        /// All other elements (e.g., Roles, Interfaces, SystemUnits) exist or are instantiated independent of the "Name".
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="ID">ID of the object.</param>
        internal static bool IsElementWithIDReference(this XElement node, string ID)
        {
            // A null or empty ID never matches, even if the node's reference attribute is also
            // empty.
            if (!string.IsNullOrEmpty(ID))
            {
                switch (node.Name.LocalName)
                {
                    case "InternalLink":
                        // Item2 of each tuple is taken as the ID to compare. An InternalLink
                        // matches if either partner side refers to the ID.
                        return node.IDReferencesInInternalLink().Any(tuple => tuple.Item2 == ID);
                    case "InternalElement":
                        return node.IEMasterID() == ID;
                    case "InterfaceIDMapping":
                        return node.Attribute("RoleInterfaceID")?.Value == ID ||
                               node.Attribute("SystemUnitInterfaceID")?.Value == ID;
                    case "ExternalInterface":
                        return node.ICMasterID() == ID;
                    case "Attribute":
                        return node.AttributeMasterID() == ID;
                    case "AttributeNameMapping":
                        return node.IsInterfaceAttributeReferenceWithID(ID);
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified element is deterministic within the CAEXFile context. 
        /// Only InternalElements, InternalLinks, ExternalInterfaces and Attributes can have a "Name" referencing attribute.
        /// All other elements (e.g., Roles, Interfaces, SystemUnits) exist or are instantiated independent of the "Name".
        /// </summary>
        /// <param name="node">The node.</param>
        internal static bool IsElementWithNameAndIDReference(this XElement node)
        {
            // InternalLink qualifies only under CAEX 2.15, where its partner references combine a
            // name with an ID.
            return node.IsElementWithNameOnlyReference() ||
                   (node.Name.LocalName == "InternalLink"
                    && node.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15) ||
                   (node.Name.LocalName == "Attribute"
                    && node.IsAttributeMirror());
        }

        /// <summary>
        /// Determines whether the specified element is deterministic within the CAEXFile context. 
        /// Only InternalElements, InternalLinks, ExternalInterfaces and Attributes can have a "Name" referencing attribute.
        /// All other elements (e.g., Roles, Interfaces, SystemUnits) exist or are instantiated independent of the "Name".
        /// </summary>
        /// <param name="node">The node.</param>
        internal static bool IsElementWithNameOnlyReference(this XElement node)
        {
            switch (node.Name.LocalName)
            {
                case "ExternalInterface":
                case "InternalElement":
                    // ExternalInterface and InternalElement elements count only when they override
                    // an inherited element.
                    if (node.IsOverridden())
                    {
                        return true;
                    }
                    break;

                case "Attribute":
                    if (node.IsOverridden())
                    {
                        return true;
                    }
                    break;

                case "AttributeNameMapping":
                // Mapping elements always refer by name, whatever their content.
                case "InterfaceNameMapping":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified element may reference an attribute type by value or path
        /// </summary>
        /// <param name="node">The node.</param>
        internal static bool IsElementWithPathReference(this XElement node)
        {
            switch (node.Name.LocalName)
            {
                case "Attribute":
                    // Mirrors refer by ID, not by path, so mirrors of Attribute, InternalElement
                    // and ExternalInterface are excluded here and handled by the ID checks.
                    return !node.IsAttributeMirror();

                case "RoleClass":
                case "InterfaceClass":
                case "SystemUnitClass":
                case "RoleRequirements":
                case "SupportedRoleClass":
                case "AttributeType":
                case "NewVersion":
                case "OldVersion":
                    return true;

                case "InternalElement":
                    return !node.IsIEMirror();

                case "ExternalInterface":
                    return !node.IsICMirror();

                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified element is within the CAEXFile context. 
        /// Only uniquely identifiable objects can have a "path" referencing attribute.
        /// All other elements (e.g OldVersion, NewVersion) exist independent on the "path".
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="path">The path of the object.</param>
        internal static bool IsElementWithPathReference(this XElement node, string path)
        {
            switch (node.Name.LocalName)
            {
                case "InternalElement":
                    return node.Attribute("RefBaseSystemUnitPath")?.Value == path;
                case "SystemUnitClass":
                case "RoleClass":
                case "InterfaceClass":
                case "ExternalInterface":
                    return node.Attribute("RefBaseClassPath")?.Value == path;
                case "RoleRequirements":
                    return node.Attribute("RefBaseRoleClassPath")?.Value == path;
                case "OldVersion":
                case "NewVersion":
                    // Version elements hold the path as element text, not as an attribute.
                    // XElement.Value concatenates all descendant text.
                    return node.Value == path;
                case "SupportedRoleClass":
                    return node.Attribute("RefRoleClassPath")?.Value == path;
                case "Attribute":
                case "AttributeType":
                    return node.Attribute("RefAttributeType")?.Value == path;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified element has ID attribute.
        /// Doesn't mean that value is a valid reference to any ID in CAEXFile.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if the specified node is InternalElement, InternalLink, ExternalInterface, Attribute,
        ///   AttributeNameMapping or InterfaceIDMapping; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsElementWithPossibleIDReference(this XElement node)
        {
            var elementName = node.Name.LocalName;
            return elementName == "InternalElement"
                || elementName == "InternalLink"
                || elementName == "ExternalInterface"
                || elementName == "Attribute"
                || elementName == "AttributeNameMapping"
                || elementName == "InterfaceIDMapping"
                ;
        }

        /// <summary>
        /// Determines whether the specified element is an ExternalInterface.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsExternalInterface(this XElement element)
        {
            return element.Name.LocalName == "ExternalInterface";
        }

        /// <summary>
        /// Determines whether the specified element is an element with a reference to an externalElement.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsExternalReference(this XElement element)
        {
            return element.Name.LocalName == "ExternalReference";
        }

        /// <summary>
        /// Determines whether the specified element is a facet.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if the specified node is an internal element that is a facet; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsFacet(this XElement node)
        {
            return node.Name.LocalName == "InternalElement" &&
                   new VALBERIOFacet(node).IsFacet;
        }

        /// <summary>
        /// Determines whether the specified element is the mirror of some external interface.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsICMirror(this XElement element)
        {
            var referenceID = XmlCAEXAttributes.ICMasterID(element);
            return CAEXPathBuilder.IsValidID(referenceID, CAEXDocument.Document(element));
        }

        /// <summary>
        /// Determines whether the specified element is the mirror of some internal element.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsIEMirror(this XElement element)
        {
            var referenceID = XmlCAEXAttributes.IEMasterID(element);
            return CAEXPathBuilder.IsValidID(referenceID, CAEXDocument.Document(element));
        }

        /// <summary>
        /// Determines whether the specified element is an InstanceHierarchy.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInstanceHierarchy(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InstanceHierarchy";
        }

        /// <summary>
        /// Determines whether [is interface attribute reference].
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="Id">The identifier.</param>
        internal static bool IsInterfaceAttributeReferenceWithID(this XElement node, string Id = "")
        {
            // RoleAttributeName is checked first. When it is a valid path, SystemUnitAttributeName
            // is never consulted, even if its ID would match.
            string interfaceId = CAEXPathBuilder.ExternalInterfaceIDInAttributeReference(node.Attribute("RoleAttributeName")?.Value, node.CaexDocument(), out bool isValidPath);
            if (isValidPath)
            {
                return string.IsNullOrEmpty(Id) || Id == interfaceId;
            }

            interfaceId = CAEXPathBuilder.ExternalInterfaceIDInAttributeReference(node.Attribute("SystemUnitAttributeName")?.Value, node.CaexDocument(), out isValidPath);
            return isValidPath && (string.IsNullOrEmpty(Id) || Id == interfaceId);
        }

        /// <summary>
        /// Determines whether the specified element is an InterfaceClass.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInterfaceClass(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InterfaceClass";
        }

        /// <summary>
        /// Determines whether the specified element is an InterfaceClassLib.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInterfaceClassLib(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InterfaceClassLib";
        }

        /// <summary>
        /// Determines whether the specified element is an IsInterfaceIDMapping.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInterfaceIDMapping(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InterfaceIDMapping";
        }

        /// <summary>
        /// Determines whether the specified element is an IsInterfaceNameMapping.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInterfaceNameMapping(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InterfaceNameMapping";
        }

        /// <summary>
        /// Determines whether the specified element is an internal element.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInternalElement(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InternalElement";
        }

        /// <summary>
        /// Determines whether the specified element is an internal link.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsInternalLink(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "InternalLink";
        }

        /// <summary>
        /// Determines whether the attribute is a RefPartnerSideA or RefPartnerSideB attribute
        /// </summary>
        /// <param name="a">Attribute</param>
        internal static bool IsInternalLinkAttribute(this XAttribute a)
        {
            var localName = a.Name.LocalName;
            return localName == "RefPartnerSideA" || localName == "RefPartnerSideB";
        }

        /// <summary>
        /// Determines whether the specified element is a library.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsLibrary(this XElement xmlNode)
        {
            var elementName = xmlNode.Name.LocalName;
            return elementName == "InstanceHierarchy" ||
                   elementName == "AttributeTypeLib" ||
                   elementName == "RoleClassLib" ||
                   elementName == "SystemUnitClassLib" ||
                   elementName == "InterfaceClassLib";
        }

        /// <summary>
        /// Determines whether the specified element is a mapping element.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsMappingElement(this XElement xmlNode)
        {
            var elementName = xmlNode.Name.LocalName;
            return elementName == "AttributeNameMapping"
                || elementName == "InterfaceNameMapping"
                || elementName == "InterfaceIDMapping";
        }

        /// <summary>
        /// Determines whether the specified element is a mirror element.
        /// </summary>
        /// <param name="element">The element.</param>
        internal static bool IsMirrorElement(this XElement element)
        {
            return element.IsExternalInterface() || element.IsBasicAttribute() || element.IsInternalElement();
        }

        /// <summary>
        /// Determines whether [is new version] [the specified element].
        /// </summary>
        /// <param name="el">The element.</param>
        internal static bool IsNewVersion(this XElement el)
        {
            return el.Name.LocalName == "NewVersion";
        }

        /// <summary>
        /// Determines whether [is old version] [the specified element].
        /// </summary>
        /// <param name="el">The element.</param>
        internal static bool IsOldVersion(this XElement el)
        {
            return el.Name.LocalName == "OldVersion";
        }

        /// <summary>
        /// Determines whether the specified element is a version reference.
        /// </summary>
        /// <param name="el">The element.</param>
        internal static bool IsVersionReference(this XElement el)
        {
            // The OldVersion test applies to any element with Version="OldVersion", while
            // NewVersion also requires an ExternalReference element.
            return (el.Name.LocalName == "ExternalReference" && el.Attribute("Version")?.Value == "NewVersion")
                || el.Attribute("Version")?.Value == "OldVersion";
        }

        /// <summary>
        /// Determines whether the specified element is a revision.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsRevision(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "Revision";
        }

        /// <summary>
        /// Determines whether the specified element is a RoleClass.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsRoleClass(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "RoleClass";
        }

        /// <summary>
        /// Determines whether the specified element is a RoleClassLib.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsRoleClassLib(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "RoleClassLib";
        }

        /// <summary>
        /// Determines whether the specified element is a RoleRequirement.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsRoleRequirement(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "RoleRequirements";
        }

        /// <summary>
        /// Determines whether the specified element is a SupportedRoleClass.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsSupportedRoleClass(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "SupportedRoleClass";
        }

        /// <summary>
        /// Determines whether the specified element is a SystemUnitClass.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsSystemUnitClass(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "SystemUnitClass";
        }

        /// <summary>
        /// Determines whether the specified element is a SystemUnitClassLib.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static bool IsSystemUnitClassLib(this XElement xmlNode)
        {
            return xmlNode.Name.LocalName == "SystemUnitClassLib";
        }

        /// <summary>
        /// Gets the name of the xml object.
        /// </summary>
        /// <param name="obj">The object.</param>
        internal static string Name(this XObject obj)
        {
            // Attributes and elements both report their local name without namespace. Any other
            // XObject kind returns null.
            var attribute = obj as XAttribute;
            if (attribute is not null)
            {
                return attribute.Name.LocalName;
            }

            var element = obj as XElement;
            return element?.Name.LocalName;
        }

        /// <summary>
        /// Gets the names of the xml element's attributes that contain Name
        /// </summary>
        /// <param name="xmlNode">xml node.</param>
        /// <returns></returns>
        internal static string[] NameReferenceAttributes(this XElement xmlNode)
        {
            switch (xmlNode.Name.LocalName)
            {
                case "ExternalInterface":
                    return new[] { "Name" };

                // Mirror attributes also refer by name through RefAttributeType. This guarded case
                // must stay above the plain Attribute case, or it is never reached.
                case "Attribute" when xmlNode.IsAttributeMirror():
                    return new[] { "Name", "RefAttributeType" };

                case "Attribute":
                    return new[] { "Name" };

                case "InternalElement":
                    return new[] { "Name" };

                case "InterfaceNameMapping":
                    return new[] { "RoleInterfaceName", "SystemUnitInterfaceName" };

                case "AttributeNameMapping":
                    return new[] { "RoleAttributeName", "SystemUnitAttributeName" };

                case "InternalLink":
                    return new[] { "RefPartnerSideA", "RefPartnerSideB" };
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Gets the name of the attribute that contains a path of the element.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static string PathReferenceAttributeName(this XElement xmlNode)
        {
            // Every element other than AttributeType maps to RefBaseClassPath, even kinds that
            // have no such attribute.
            return xmlNode.Name.LocalName == "AttributeType"
                ? "RefAttributeType"
                : "RefBaseClassPath";
        }

        /// <summary>
        /// Gets the names of the node's attributes that contain a path reference
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static string[] PathReferenceAttributes(this XElement xmlNode)
        {
            // The order matters: Attribute and AttributeType must be tested before IsCAEXClass,
            // which also accepts AttributeType, and InternalElement before the class and interface
            // branch.
            if (xmlNode.IsBasicAttribute() || xmlNode.IsAttributeType())
            {
                return new[] { "RefAttributeType" };
            }
            else if (xmlNode.IsInternalElement())
            {
                return new[] { "RefBaseSystemUnitPath" };
            }
            else if (xmlNode.IsCAEXClass() || xmlNode.IsExternalInterface())
            {
                return new[] { "RefBaseClassPath" };
            }
            else
            {
                switch (xmlNode.Name.LocalName)
                {
                    case "RoleRequirements":
                        return new[] { "RefBaseRoleClassPath" };

                    case "SupportedRoleClass":
                        return new[] { "RefRoleClassPath" };

                    case "InternalLink" when xmlNode.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15:
                        return new[] { "RefPartnerSideA", "RefPartnerSideB" };

                    default:
                        // For version elements the pseudo name "Value" marks that the element text
                        // holds the path. For any other element the result is a one-item array
                        // holding an empty string, not an empty array.
                        return new[] { xmlNode.PathReferenceValue() };
                }
            }
        }

        /// <summary>
        /// Checks if the element contains a path in the form of the velue of the element
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        internal static string PathReferenceValue(this XElement xmlNode)
        {
            return xmlNode.IsNewVersion() || xmlNode.IsOldVersion() ? "Value" : string.Empty;
        }

        /// <summary>
        /// Gets the referenced element from the reference attribute.
        /// </summary>
        /// <param name="reference">The element with a reference.</param>
        /// <param name="nameReference">Optional name reference.</param>
        internal static XElement ReferencedElement(this XAttribute reference, string nameReference = null)
        {
            // InternalLink partner and RefAttributeType attributes are tested before the mapping
            // check. Any other attribute falls back to the overridden-element lookup.
            if (reference.IsInternalLinkAttribute())
            {
                return XmlOperation.InterfaceFromInternalLinkAttribute(reference, nameReference);
            }
            else if (reference.IsAttributeReference())
            {
                return XmlOperation.MasterAttribute(reference, nameReference);
            }
            else if (reference.Parent.IsMappingElement())
            {
                return XmlCAEXMapping.ReferencedElementFromMapping(reference, nameReference);
            }

            // nameReference replaces the stored value when given, so a pending rename can be
            // resolved before it is written.
            return reference.Parent.OverriddenElements(nameReference ?? reference.Value).FirstOrDefault();
        }

        /// <summary>
        /// Gets the referenced element from the reference element.
        /// </summary>
        /// <param name="reference">The element with a reference.</param>
        /// <param name="newValue">Optional new value to be used with references that are not yet written to node</param>
        internal static XElement ReferencedElement(this XElement reference, string newValue = null)
        {
            var textPath = reference.Value;
            // newValue is used only when the element has no text yet; existing text always wins.
            if(string.IsNullOrEmpty(textPath) && !string.IsNullOrEmpty(newValue)) 
            {
                textPath = newValue;
            }

            // Only OldVersion and NewVersion elements resolve, through the query service's path
            // search. Every other element returns null.
            return reference.IsNewVersion() || reference.IsOldVersion()
                ? ServiceLocator.QueryService.FindByPath(reference.CaexDocument(), textPath, true)?.Node
                : null;
        }

        /// <summary>
        /// Gets the referenced element from the reference object.
        /// </summary>
        /// <param name="reference">The element or attribute with a reference.</param>
        /// <param name="newValue">Optional new value to be used with references that are not yet written to node</param>
        internal static XElement ReferencedElement(this XObject reference, string newValue = null)
        {
            if (reference is XAttribute attribute)
            {
                return attribute.ReferencedElement(newValue);
            }

            // XObjects that are neither attribute nor element, such as text or comments, resolve
            // to null.
            return reference is XElement element
                ? element.ReferencedElement(newValue)
                : null;
        }

        /// <summary>
        /// Gets the VALBERIOSchemaManager for an element.
        /// </summary>
        /// <param name="xmlNode">The xml node.</param>
        /// <returns></returns>
        internal static VALBERIOSchemaManager SchemaManager(this XElement xmlNode)
        {
            // Any namespace other than the 3.0 CAEX namespace, including no namespace, selects the
            // 2.15 manager.
            return xmlNode.Name.Namespace != VALBERIOSchemaManager3_0.CAEXNamespace
                ? VALBERIOSchemaManager2_15.Instance
                : VALBERIOSchemaManager3_0.Instance;
        }

        /// <summary>
        /// Gets the value of the xml object.
        /// </summary>
        /// <param name="obj">The object.</param>
        internal static string Value(this XObject obj)
        {
            var attribute = obj as XAttribute;
            if (attribute is not null)
            {
                return attribute.Value;
            }

            var element = obj as XElement;
            return element?.Value;
        }

        /// <summary>
        /// Gets the xml name of an element, including namespace.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="tagname">The name of the tag.</param>
        internal static XName XName(this XElement node, string tagname)
        {
            // A null node behaves like an element with no namespace, so the bare tag name is
            // returned.
            var schemaNamespace = node?.Name.Namespace ?? XNamespace.None;

            if (schemaNamespace != XNamespace.None)
            {
                return schemaNamespace + tagname;
            }

            return tagname;
        }
    }
}
