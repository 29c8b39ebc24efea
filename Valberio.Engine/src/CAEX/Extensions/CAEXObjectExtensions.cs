using Valberio.Engine.Resources.Files;
using Valberio.Engine.Xml.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Extensions
{
  /// <summary>
  /// Extension helpers on CAEX objects for copying, creating child elements, and comparing
  /// revisions and versions.
  /// </summary>
  public static class CAEXObjectExtensions
  {
    /// <summary>
    /// Copies this CAEXObject and gives the copy the given name.
    /// </summary>
    /// <param name="caexObject"></param>
    /// <param name="name">
    /// the name of the copy.
    /// </param>
    /// <returns>
    /// the copy (i.e. clone) of this CAEXObject or null, when the copy is not a CAEXObject.
    /// </returns>
    public static CAEXObject Copy(this CAEXObject caexObject, string name)
    {
      // The meaning of the three flags is set by Copy's overload; the result is null when the copy
      // is not a CAEXObject.
      var result = caexObject.Copy(true, true, false) as CAEXObject;
      if (result is null)
        return null;

      result.Name = name;
      return result;
    }

    public static string GetFullNodePath(this ICAEXObject caexObject)
    {
      return caexObject.Node.GetFullNodePath();
    }

    /// <summary>
    /// Set the description Element if provided. Another possibility could be to edit the Annotation Element.
    /// </summary>
    [System.Obsolete("Set the value with the Description Property")]
    public static void SetDescription(this ICAEXObject caexObject, string description)
    {
      caexObject.Description = description;
    }

    /// <summary>
    /// Create a new empty AdditionalInformation element and prepend them as
    /// first child to this caexObject.
    /// </summary>
    /// <param name="asFirst">
    /// When it's false, the AdditionalInformation element will be appended to the end
    /// </param>
    /// <returns>the new AdditionalInformation </returns>
    internal static XElement New_AdditionalInformation(this ICAEXBasicObject caexObject, bool asFirst = true)
    {
      return asFirst ? caexObject.AdditionalInformation.Prepend() : caexObject.AdditionalInformation.Append();
    }

    /// <summary>
    /// Create and insert a new Node as first child of this sequence. The new node will have the given name.
    /// </summary>
    internal static T NewElement<T>(this CAEXSequence<T> sequence, string name, bool asFirst = true) where T : CAEXObject
    {
      var element = asFirst ? sequence.Prepend() : sequence.Append();
      element.Name = name;
      return element;
    }


    /// <summary>
    /// Checks, if the given element is a new revision of this element.
    /// </summary>
    public static bool IsNewVersion(this CAEXObject caexObject, CAEXObject testVersion)
    {
      // Paths are matched with EndsWith, so a revision path that is merely longer but has the same
      // ending also qualifies. Name and Version must then match as well.
      var newVersionPath = testVersion.CAEXPath();

      var newVersions = caexObject.Revision
        .Where(r => !r.IsExtension && !string.IsNullOrEmpty(r.NewVersion) && r.NewVersion.EndsWith(newVersionPath))
        .ToList();
      if (newVersions.Count > 0)
      {
        foreach (var newVersion in newVersions)
        {
          var newVersionState = newVersion.NewVersionObject;
          if (newVersionState is not null && newVersionState.Version == testVersion.Version &&
            newVersionState.Name == testVersion.Name)
          {
            return true;
          }
        }
      }

      // When this object does not list the candidate as a new version, the candidate's own
      // revisions are checked for an old-version entry that points back here.
      var oldVersionPath = caexObject.CAEXPath();

      var oldVersions = testVersion.Revision
        .Where(r => !r.IsExtension && !string.IsNullOrEmpty(r.OldVersion) && r.OldVersion.EndsWith(oldVersionPath))
        .ToList();
      if (oldVersions.Count == 0)
      {
        return false;
      }

      foreach (var oldVersion in oldVersions)
      {
        var oldVersionState = oldVersion.OldVersionObject;
        if (oldVersionState is not null && oldVersionState.Version == caexObject.Version &&
            oldVersionState.Name == caexObject.Name)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns all by this element changed OldVersions
    /// </summary>
    /// <returns>enumerable</returns> 
    public static IEnumerable<CAEXBasicObject> OldVersions(this CAEXBasicObject caexObject)
    {
      // Entries are filtered eagerly, but OldVersionObject may still be null for a path that does
      // not resolve, so callers can receive null items.
      var oldVersions = caexObject.Revision
        .Where(r => !r.IsExtension && !string.IsNullOrEmpty(r.OldVersion))
        .ToList();
      if (oldVersions.Count > 0)
      {
        foreach (var revisionState in oldVersions)
        {
          yield return revisionState.OldVersionObject;
        }
      }
    }

    /// <summary>
    /// Returns all by this element changed NewVersions
    /// </summary>
    /// <returns>enumerable</returns>
    public static IEnumerable<CAEXObject> NewVersions(this CAEXBasicObject caexObject)
    {
      // As with OldVersions, a NewVersion path that does not resolve can yield null.
      var newVersions = caexObject.Revision
        .Where(r => !r.IsExtension && !string.IsNullOrEmpty(r.NewVersion))
        .ToList();
      if (newVersions.Count > 0)
      {
        foreach (var newVersion in newVersions)
        {
          yield return newVersion.NewVersionObject;
        }
      }
    }

    /// <summary>
    /// Returns all by this element defined Revisions
    /// </summary>
    /// <returns>enumerable</returns>
    public static IEnumerable<RevisionType> OldRevisions(this CAEXBasicObject caexObject)
    {
      return caexObject.Revision.Where(r => !r.IsExtension && !string.IsNullOrEmpty(r.OldVersion));
    }

    /// <summary>
    /// Returns all by this element defined Extensions
    /// </summary>
    /// <returns>enumerable</returns> 
    public static IEnumerable<RevisionType> Extensions(this CAEXBasicObject caexObject)
    {
      // Extensions are revisions marked IsExtension; an OldVersion must be present for an entry to
      // count.
      return caexObject.Revision.Where(r => r.IsExtension && !string.IsNullOrEmpty(r.OldVersion));
    }

    /// <summary>
    /// Return the Semantic Version. Negative or non strict version parts are replaced by a corrected version.
    /// </summary>
    public static SemanticVersion SemanticVersion(this ICAEXBasicObject caexObject, string defaultVersion = null)
    {
      // The default is used only when Version is null, not when it is empty.
      var version = caexObject.Version ?? defaultVersion;
      if (!string.IsNullOrEmpty(version) && Valberio.Engine.Resources.Files.SemanticVersion.TryParse(version, out var semanticVersion))
      {
        var major = semanticVersion.Version.Major;
        var minor = semanticVersion.Version.Minor;
        var patch = semanticVersion.Version.Build;
        var negativeVersions = false;
        // Negative parts become 1.0.0-style defaults: major falls back to 1, while minor and patch
        // fall back to 0. For example, a parsed version with major -1 and minor 2 becomes 1.2.0.
        if (major < 0)
        {
          major = 1;
          negativeVersions = true;
        }

        if (minor < 0)
        {
          minor = 0;
          negativeVersions = true;
        }

        if (patch < 0)
        {
          patch = 0;
          negativeVersions = true;
        }

        // Rebuilding from only major, minor and patch drops any pre-release or metadata when the
        // text is not strict, so "1.2" comes back as 1.2.0.
        if (negativeVersions || !Valberio.Engine.Resources.Files.SemanticVersion.TryParseStrict(version, out _))
        {
          semanticVersion = new SemanticVersion(major, minor, patch);
        }

        return semanticVersion;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Checks, if the given element has a new Version with the given name
    /// </summary>
    public static bool HasNewVersion(this CAEXBasicObject caexObject, string name)
    {
      // Only the ending of the path is matched, so a short name can match several revisions.
      return caexObject.Revision.Any(r => !r.IsExtension && !string.IsNullOrEmpty(r.NewVersion) && r.NewVersion.EndsWith(name));
    }


    /// <summary>
    /// Checks, if the given element is an extended version of this element.
    /// </summary>
    public static bool IsExtendedVersion(this CAEXObject caexObject, CAEXObject testVersion)
    {
      // Like the old-version check in IsNewVersion, but only revisions marked IsExtension on the
      // candidate are considered.
      var oldVersionPath = caexObject.CAEXPath();

      var oldVersions = testVersion.Revision
        .Where(r => r.IsExtension && !string.IsNullOrEmpty(r.OldVersion) && r.OldVersion.EndsWith(oldVersionPath))
        .ToList();
      if (oldVersions.Count == 0)
      {
        return false;
      }

      foreach (var oldVersion in oldVersions)
      {
        var oldVersionState = oldVersion.OldVersionObject;
        if (oldVersionState is not null && oldVersionState.Version == caexObject.Version &&
            oldVersionState.Name == caexObject.Name)
        {
          return true;
        }
      }

      return false;
    }
  }
}
