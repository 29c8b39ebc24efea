using System.Collections.Generic;
using System.Linq;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Queries on CAEX documents: find by ID or path, references, class derivations, mirrors and internal links.
/// </summary>
public interface IQuery : IAMLService
{
    /// <summary>Classes of the given element kind that directly refer to the class at classPath.</summary>
    IEnumerable<CAEXObject> AllClassReferences(CAEXDocument document, string classPath, string elementName = "");

    /// <summary>Classes that directly refer to the given class.</summary>
    IEnumerable<CAEXObject> AllClassReferences(CAEXObject caexObject);

    /// <summary>Classes that directly or indirectly refer to the given class.</summary>
    IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXObject caexObject);

    /// <summary>Classes of the given element kind that directly or indirectly refer to the class at classPath.</summary>
    IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXDocument document, string classPath, string elementName = "");

    /// <summary>All elements within the scope that can be referenced by a CAEXPath, keyed by that path.</summary>
    ILookup<string, ICAEXReference> AllElementsIdentifiedByCAEXPath(CAEXBasicObject caexObject);

    /// <summary>All elements within the scope that refer to something by alias, keyed by alias.</summary>
    ILookup<string, ICAEXReference> AllElementsWithAliasReference(CAEXBasicObject caexObject, string elementName = "");

    /// <summary>All elements within the scope that refer to something by CAEXPath, keyed by path.</summary>
    ILookup<string, ICAEXReference> AllElementsWithCAEXPathReference(CAEXBasicObject caexObject, string elementName = "", bool includeSelf = false);

    /// <summary>All elements within the scope that refer to something by ID, keyed by ID.</summary>
    ILookup<string, ICAEXReference> AllElementsWithIDReference(CAEXBasicObject caexObject, string elementName = "");

    /// <summary>All elements within the scope that carry a mandatory ID, keyed by ID.</summary>
    ILookup<string, ICAEXReference> AllElementsWithIDs(CAEXBasicObject caexObject, string ID = "");

    /// <summary>System unit classes within the scope that hold internal links.</summary>
    IEnumerable<SystemUnitClassType> AllElementsWithInternalLinks(CAEXBasicObject caexObject);

    /// <summary>All elements within the scope that refer to something by name, keyed by name.</summary>
    ILookup<string, ICAEXReference> AllElementsWithNameReference(CAEXBasicObject caexObject, string elementName = "");

    /// <summary>All external data connectors of the document, optionally only those within caexObject.</summary>
    IEnumerable<ExternalInterfaceType> AllExternalDataReferences(CAEXDocument document, CAEXBasicObject caexObject = null);

    /// <summary>All external interfaces derived from the given interface class, optionally only those within caexObject.</summary>
    IEnumerable<ExternalInterfaceType> AllExternalInterfacesOfType(CAEXDocument document, string interfaceClassPath, CAEXBasicObject caexObject = null);

    /// <summary>Internal elements within the scope that hold internal links.</summary>
    IEnumerable<InternalElementType> AllInternalElementsWithInternalLinks(CAEXBasicObject caexObject);

    /// <summary>Attributes that are mirrors of the master attribute.</summary>
    IEnumerable<AttributeType> AttributeMirrors(AttributeType master);

    /// <summary>Elements within the scope that refer to something through the given alias.</summary>
    IEnumerable<ICAEXReference> ElementsWithAliasReference(CAEXBasicObject caexObject, string alias, string elementName = "");

    /// <summary>Elements within the scope that refer to the given CAEXPath.</summary>
    IEnumerable<ICAEXReference> ElementsWithCAEXPathReference(CAEXBasicObject caexObject, string caexPath, string elementName = "");

    /// <summary>Elements within the scope that refer to the given ID.</summary>
    IEnumerable<ICAEXReference> ElementsWithIDReference(CAEXBasicObject caexObject, string ID, string elementName = "");

    /// <summary>System unit classes at the ends of the internal links within the scope.</summary>
    IEnumerable<SystemUnitClassType> ElementsWithInternalLinkRelations(CAEXBasicObject caexObject);

    /// <summary>External interfaces that are mirrors of the master interface.</summary>
    IEnumerable<ExternalInterfaceType> ExternalInterfaceMirrors(ExternalInterfaceType master);

    /// <summary>The element with the given ID; the ID may carry an alias prefix.</summary>
    CAEXObject FindByID(CAEXDocument caexDocument, string id, bool resolveAlias = true);

    /// <summary>The element with the given CAEXPath; the path may carry an alias prefix.</summary>
    CAEXObject FindByPath(CAEXDocument caexDocument, string path, bool resolveAlias = true);

    /// <summary>External interfaces at the ends of the internal links within the scope.</summary>
    IEnumerable<ExternalInterfaceType> InterfacesWithInternalLinkRelations(CAEXBasicObject caexObject);

    /// <summary>Internal elements that are mirrors of the master element.</summary>
    IEnumerable<InternalElementType> InternalElementMirrors(InternalElementType master);

    /// <summary>Internal links that connect the given system unit class.</summary>
    IEnumerable<InternalLinkType> InternalLinksToElement(SystemUnitClassType systemUnitClass);

    /// <summary>Internal links that connect the given external interface.</summary>
    IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface);

    /// <summary>True if the internal element has mirrors.</summary>
    bool IsMaster(InternalElementType element);

    /// <summary>True if the external interface has mirrors.</summary>
    bool IsMaster(ExternalInterfaceType element);

    /// <summary>True if the attribute has mirror attributes.</summary>
    bool IsMaster(AttributeType attribute);

    /// <summary>True if something refers to the object by CAEXPath or ID.</summary>
    bool IsReferenced(CAEXObject caexObject);
}
