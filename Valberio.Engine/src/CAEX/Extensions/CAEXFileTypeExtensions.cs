using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace  Valberio.Engine.CAEX.Extensions
{
  /// <summary>
  /// Extension helpers on CAEXFileType for lookup, library import, insertion and tree walking; most
  /// old-style members are thin wrappers that forward to Insert or the standard query.
  /// </summary>
  public static class CAEXFileTypeExtensions
  {
    /// <summary>
    /// FindByID implementation using the standard query
    /// </summary>
    /// <returns>The corresponding CAEXObject element</returns>
    [Obsolete("Use the standard Query FindByID. If fast dictionary based access is required, register a FastQueryService.")]
    public static CAEXObject FindFastByID(this CAEXFileType caexFile, string ID, bool includeExternals = false)
    {
      // The includeExternals argument is ignored here; the query is always called with true, and a
      // file without a CAEXDocument yields null instead of throwing.
      return caexFile.CAEXDocument()?.FindByID(ID, true);
    }

    /// <summary>
    /// Typed FindByID implementation using the standard query
    /// </summary>
    /// <typeparam name="T">CAEXObject element type, which must be compatible</typeparam>
    /// <returns>The corresponding CAEXObject element or null, when the element doesn't exists or it's not compatible</returns>
    [Obsolete("Use the standard Query FindByID. If fast dictionary based access is required, register a FastQueryService.")]
    public static T FindFastByID<T>(this CAEXFileType caexFile, string ID, bool includeExternals = false)
      where T : CAEXObject
    {
      // A found element of an incompatible type becomes null through the as cast, so null here
      // does not prove the ID is absent.
      return caexFile.CAEXDocument()?.FindByID(ID, true) as T;
    }

    /// <summary>
    /// FindByPath implementation using the standard query
    /// </summary>
    /// <returns>The corresponding CAEXObject element</returns>
    [Obsolete("Use the standard Query FindByPath. If fast dictionary based access is required, register a FastQueryService.")]
    public static CAEXObject FindFastByPath(this CAEXFileType caexFile, string path, bool includeExternals = false)
    {
      // As with FindFastByID, includeExternals is ignored and true is always passed to the query.
      return caexFile.CAEXDocument()?.FindByPath(path, true);
    }

    /// <summary>
    /// Typed FindByPath implementation using the standard query
    /// </summary>
    /// <typeparam name="T">CAEXObject element type, which must be compatible</typeparam>
    /// <returns>The corresponding CAEXObject element or null, when the element doesn't exists or it's not compatible</returns>
    [Obsolete("Use the standard Query FindByPath. If fast dictionary based access is required, register a FastQueryService.")]
    public static T FindFastByPath<T>(this CAEXFileType caexFile, string path, bool includeExternals = false)
    where T : CAEXObject
    {
      return caexFile.CAEXDocument()?.FindByPath(path, true) as T;
    }

    /// <summary>
    /// Import a AttributeTypeLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use ImportAttributeTypeLib")]
    public static AttributeTypeLibType Import_AttributeTypeLib(this CAEXFileType caexFile, AttributeTypeLibType attributeTypeLib)
    {
      return ImportLibrary<AttributeTypeLibType>(caexFile, attributeTypeLib);
    }

    /// <summary>
    /// Import a InstanceHierarchy
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use ImportInstanceHierarchy")]
    public static InstanceHierarchyType Import_InstanceHierarchy(this CAEXFileType caexFile, InstanceHierarchyType instanceHierarchy)
    {
      return ImportLibrary<InstanceHierarchyType>(caexFile, instanceHierarchy);
    }

    /// <summary>
    /// Import a InterfaceClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use ImportInterfaceClassLib")]
    public static InterfaceClassLibType Import_InterfaceClassLibHierarchy(this CAEXFileType caexFile, InterfaceClassLibType interfaceClassLib)
    {
      return ImportLibrary<InterfaceClassLibType>(caexFile, interfaceClassLib);
    }

    /// <summary>
    /// Import a RoleClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use ImportRoleClassLib")]
    public static RoleClassLibType Import_RoleClassLibHierarchy(this CAEXFileType caexFile, RoleClassLibType roleClassLib)
    {
      return ImportLibrary<RoleClassLibType>(caexFile, roleClassLib);
    }

    /// <summary>
    /// Import a SystemUnitClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use ImportSystemUnitClassLib")]
    public static SystemUnitClassLibType Import_SystemUnitClassLibHierarchy(this CAEXFileType caexFile, SystemUnitClassLibType systemUnitClassLib)
    {
      return ImportLibrary<SystemUnitClassLibType>(caexFile, systemUnitClassLib);
    }

    /// <summary>
    /// Import a AttributeTypeLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static AttributeTypeLibType ImportAttributeTypeLib(this CAEXFileType caexFile, AttributeTypeLibType attributeTypeLib)
    {
      return ImportLibrary<AttributeTypeLibType>(caexFile, attributeTypeLib);
    }

    /// <summary>
    /// Import a InstanceHierarchy
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static InstanceHierarchyType ImportInstanceHierarchy(this CAEXFileType caexFile, InstanceHierarchyType instanceHierarchy)
    {
      return ImportLibrary<InstanceHierarchyType>(caexFile, instanceHierarchy);
    }

    /// <summary>
    /// Import a InterfaceClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static InterfaceClassLibType ImportInterfaceClassLib(this CAEXFileType caexFile, InterfaceClassLibType interfaceClassLib)
    {
      return ImportLibrary<InterfaceClassLibType>(caexFile, interfaceClassLib);
    }

    /// <summary>
    /// Import a RoleClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static RoleClassLibType ImportRoleClassLib(this CAEXFileType caexFile, RoleClassLibType roleClassLib)
    {
      return ImportLibrary<RoleClassLibType>(caexFile, roleClassLib);
    }

    /// <summary>
    /// Import a SystemUnitClassLib
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static SystemUnitClassLibType ImportSystemUnitClassLib(this CAEXFileType caexFile, SystemUnitClassLibType systemUnitClassLib)
    {
      return ImportLibrary<SystemUnitClassLibType>(caexFile, systemUnitClassLib);
    }

    /// <summary>
    /// Assures that an external reference exists in the CAEXFile. If there isn't
    /// already a matching one (equal path), will be appended as a new one.
    /// </summary>
    /// <param name="caexFile">caexFile to which the remote reference should be appended</param>
    /// <param name="externalReference">the external reference element</param>
    /// <remarks>Use CAEXFileType.Insert instead</remarks>
    [Obsolete("use CAEXFileType.Insert instead")]
    public static void Insert_ExternalReference(this CAEXFileType caexFile, ExternalReferenceType externalReference)
    {
      caexFile.Insert(externalReference, false);
    }

    /// <summary>
    /// Retrieves information from the filename if the filename has the structure "producer_domain_libType_extension_edition_version",
    /// where the extension part is optional
    /// </summary>
    public static void GetVALBERIOInfoFromFilename(this CAEXFileType caexFile, out string producer, out string domain, out string version, out string edition, out string libType, out string extension)
    {
      producer = null;
      domain = null;
      version = null;
      edition = null;
      libType = null;
      extension = null;

      // With six parts the fourth is read as the extension; with five it is skipped. For example,
      // "p_d_lib_ext_2_1" gives edition "2" and version "1", and "p_d_lib_2_1" gives the same
      // edition and version with a null extension.
      string[] parts = caexFile.FileName.Split('_');
      int i = 0;
      // With fewer than five parts every out value stays null. With more than six parts the
      // extension is skipped and the trailing parts are left unread.
      if (parts.Length >= 5)
      {
        producer = parts[i++];
        domain = parts[i++];
        libType = parts[i++];
        if (parts.Length == 6)         
          extension = parts[i++];
        edition = parts[i++];
        // Version is read last, so it always follows edition in the filename.
        version = parts[i];
      }
    }

    /// <summary>
    /// Insert an InstanceHierarchy element, after last existing element with type
    /// InstanceHierarchy (then SystemUnitClassLibHierarchy, RoleClassLibHierarchy,
    /// InterfaceClassLibHierarchy), then first child of CAEXFile
    /// </summary>
    /// <remarks>Use CAEXFileType.Insert instead</remarks>
    [Obsolete("use CAEXFileType.Insert instead")]
    public static void Insert_InstanceHierarchy(this CAEXFileType caexFile, InstanceHierarchyType instanceHierarchyNode)
    {
      caexFile.Insert(instanceHierarchyNode, false);
    }

    /// <summary>
    /// Insert an InterfaceClassLib element, after last existing element with type
    /// RoleClassLibHierarchy, after SystemUnitClassLibHierarchy, then even after
    /// any InstanceHierarchy and then first child of CAEXFile.
    /// </summary>
    /// <remarks>Use CAEXFileType.Insert instead</remarks>
    [Obsolete("use CAEXFileType.Insert instead")]
    public static void Insert_InterfaceClassLibHierarchy(this CAEXFileType caexFile, InterfaceClassLibType interfaceClassLibNode)
    {
      caexFile.Insert(interfaceClassLibNode, false);
    }

    /// <summary>
    /// Insert an RoleClassLib element, after last existing element with type
    /// SystemUnitClassLibHierarchy, after InterfaceClassLibHierarchy, after
    /// InstanceHierarchy or first child of CAEXFile.
    /// </summary>
    /// <remarks>Use CAEXFileType.Insert instead</remarks>
    [Obsolete("use CAEXFileType.Insert instead")]
    public static void Insert_RoleClassLibHierarchy(this CAEXFileType caexFile, RoleClassLibType roleClassLib)
    {
      caexFile.Insert(roleClassLib, false);
    }

    /// <summary>
    /// Insert an SystemUnitClassLib element, after last existing element with type
    /// SystemUnitClassLibHierarchy, after RoleClassLibHierarchy, after
    /// InterfaceClassLibHierarchy, after InstanceHierarchy or there as first child of CAEXFile.
    /// </summary>
    /// <remarks>Use CAEXFileType.Insert instead</remarks>
    [Obsolete("use CAEXFileType.Insert instead")]
    public static void Insert_SystemUnitClassLibHierarchy(this CAEXFileType caexFile, SystemUnitClassLibType systemUnitClassLib)
    {
      caexFile.Insert(systemUnitClassLib, false);
    }

    /// <summary>
    /// Create a new ExternalReference and append it to this CAEXFile.
    /// </summary>
    public static ExternalReferenceType New_ExternalReference(this CAEXFileType caexFile, string path, string alias)
    {
      return caexFile.ExternalReference.Append(("Alias", alias), ("Path", path));
    }

    /// <summary>
    /// Create a new InstanceHierarchy element and append it to the END of this
    /// CAEXFile.
    /// </summary>
    public static InstanceHierarchyType New_InstanceHierarchy(this CAEXFileType caexFile, string name)
    {
      return caexFile.InstanceHierarchy.Append(name);
    }

    /// <summary>
    /// Create a new InterfaceClassLibHierarchy and append it to the END of this
    /// CAEXFile.
    /// </summary>
    public static InterfaceClassLibType New_InterfaceClassLibHierarchy(this CAEXFileType caexFile, string name)
    {
      return caexFile.InterfaceClassLib.Append(name);
    }

    /// <summary>
    /// Create a new RoleClassLibHierarchy and append it to the END of this
    /// CAEXFile.
    /// </summary>
    public static RoleClassLibType New_RoleClassLibHierarchy(this CAEXFileType caexFile, string name)
    {
      return caexFile.RoleClassLib.Append(name);
    }

    /// <summary>
    /// Create a new SystemUnitClassLibHierarchy and append it to the END of this
    /// CAEXFile.
    /// </summary>
    public static SystemUnitClassLibType New_SystemUnitClassLibHierarchy(this CAEXFileType caexFile, string name)
    {
      return caexFile.SystemUnitClassLib.Append(name);
    }

    /// <summary>
    /// A preorder traversal of the tree starting with the source enumerator,
    /// using the childSelector to get the children of each node.    
    /// </summary>
    public static IEnumerable PreorderTraversal(this CAEXFileType caexFile, IEnumerator source, Func<object, IEnumerator> childSelector)
    {
      // The traversal keeps one enumerator per open level and pushes a child enumerator as soon as
      // its parent value is recorded, so each node appears before its descendants.
      var stack = new Stack<IEnumerator>();
      stack.Push(source);
      // The results are collected eagerly into a list, so the whole tree is walked before anything
      // is returned, and a cycle in childSelector would never end.
      var res = new List<object>();     
      while (stack.Count > 0)
      {
        IEnumerator iter = stack.Peek();
        if (iter.MoveNext())
        {
          object value = iter.Current;
          res.Add(value);
          IEnumerator children = childSelector(value);
          // A null from childSelector marks a leaf; nothing is pushed for it.
          if (children != null)          
            stack.Push(children);
        }
        else        
          stack.Pop();      
      }
      return res;
    }

    /// <summary>
    /// Two references count as equal only when their Path values match; the Alias is not compared.
    /// </summary>
    internal static bool ContainsReference(CAEXFileType caexFile, ExternalReferenceType externalRef)
    {
      return caexFile.ExternalReference.Any(existingRef => existingRef.Path == externalRef.Path);
    }

    /// <summary>
    /// Deep-copies the library node into this file, rewrites alias references that now point at a
    /// library present in this file, and carries the remaining external references across.
    /// </summary>
    private static T ImportLibrary<T>(this CAEXFileType caexFile, T library) where T : CAEXObject
    {
      if (library == null)
      {
        throw new ArgumentNullException(nameof(library));
      }

      // The source document must share this file's schema, because paths are later parsed with the
      // source schema and copied unchanged.
      CAEXDocument document = library.CAEXDocument();
      if (caexFile.CAEXSchema() != document.Schema)
      {
        throw new NotSupportedException("Importing elements with different schema's is not supported");
      }

      // Unique naming is suspended around the insert so the copy keeps its names; this assumes the
      // service's Resume undoes Suspend. If Insert throws, Resume is never reached.
      var service = ServiceLocator.GetService<IUniqueName>();
      service?.Suspend();

      // new XElement(library.Node) makes a detached deep copy, so the source document is left
      // untouched.
      var instanceHierarchyCopy = new XElement(library.Node).CreateCAEXWrapper() as T;
      caexFile.Insert(instanceHierarchyCopy, false);

      service?.Resume();

      var references = new List<ExternalReferenceType>();
      foreach (ExternalReferenceType externalRef in document.CAEXFile.ExternalReference)
      {
        // Here existing means that this reference does not need to be carried across.
        var existing = false;
        var aliasReferences = ServiceLocator.QueryService
          .ElementsWithAliasReference(instanceHierarchyCopy, externalRef.Alias, "")
          .ToList();
        // When no copied element uses this alias, the reference is not needed and is skipped.
        if (aliasReferences.Count == 0)
        {
          existing = true;
        }
        else
        {
          foreach (ICAEXReference r in aliasReferences)
          {
            var value = r.ReferenceAttributeValue;
            if (!string.IsNullOrEmpty(value) && r.CaexObject != null)
            {
              // Element [1] is taken as the library name that follows the alias in the path.
              var referenceNames = CAEXPathBuilder.PathNameArray(value, document.Schema, false);
              if (caexFile.Node.Elements().Any(e => e.IsLibrary() && e.CAEXNameOfElement() == referenceNames[1]))
              {
                // This drops the alias and its separator, for example "Lib@A/B" becomes "A/B" when
                // the alias is "Lib" and the separator is a single character, so the reference
                // resolves locally.
                r.SetValue(value[(externalRef.Alias.Length + 1)..]);
                // One resolvable element is enough to mark the whole alias as not needed, even
                // when other elements with the same alias were not rewritten.
                existing = true;
              }
            }
          }
        }

        if (!existing)
        {
          references.Add(externalRef);
        }
      }

      // Only references whose Path is not already in this file are inserted, so a repeated import
      // adds no duplicates.
      foreach (var externalRef in references.Where(externalRef => !ContainsReference(caexFile, externalRef)))
      {
        caexFile.Insert(externalRef.Copy(), false);
      }

      return instanceHierarchyCopy;
    }
  }
}
