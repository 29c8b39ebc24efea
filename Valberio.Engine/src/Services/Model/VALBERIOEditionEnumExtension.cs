/*
 * Maps between the edition enum, its text labels and QuaviFen version strings. A version string
 * can be turned straight into a label or into an enum value. The label-to-enum mapping reverses
 * the enum-to-label one. IsDocumentEdition compares an edition with the one derived from a
 * document's version.
 */
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Model
{
  public static class VALBERIOEditionEnumExtension
  {
    public static string VALBERIOEditionString(this VALBERIOEditionEnum quaviFenEdition)
    {
      return quaviFenEdition switch
      {
        VALBERIOEditionEnum.Edition1 => "VALBERIOEd1",
        VALBERIOEditionEnum.Edition2 => "VALBERIOEd2",
        _ => "unknown",
      };
    }

    /// <summary>
    /// Returns true for any edition other than Edition1 and Edition2, such as AllEditions, so such
    /// an edition matches every document; for Edition1 the document's version must be "2.0".
    /// </summary>
    public static bool IsDocumentEdition(this VALBERIOEditionEnum quaviFenEdition, CAEXDocument document)
    {
      return quaviFenEdition switch
      {
        VALBERIOEditionEnum.Edition1 => VALBERIOEditionFromVersion(document.QuaviFenVersion()) == VALBERIOEditionEnum.Edition1,
        VALBERIOEditionEnum.Edition2 => VALBERIOEditionFromVersion(document.QuaviFenVersion()) == VALBERIOEditionEnum.Edition2,
        _ => true,
      };
    }

    public static string VALBERIOEditionStringFromVersion(this string quaviFenVersion)
    {
      switch (quaviFenVersion)
      {
        case "2.0":
          return "VALBERIOEd1";
        case "2.1":
          return "VALBERIOEd2";
        case "2.10":
          return "VALBERIOEd2";
        default:
          return "unknown";
      }
    }

    /// <summary>
    /// Both "2.1" and "2.10" map to Edition2; any other string, null included, falls to
    /// AllEditions, which IsDocumentEdition never counts as Edition1 or Edition2.
    /// </summary>
    public static VALBERIOEditionEnum VALBERIOEditionFromVersion(this string quaviFenVersion)
    {
      switch (quaviFenVersion)
      {
        case "2.0":
          return VALBERIOEditionEnum.Edition1;
        case "2.1":
          return VALBERIOEditionEnum.Edition2;
        case "2.10":
          return VALBERIOEditionEnum.Edition2;
        default:
          return VALBERIOEditionEnum.AllEditions;
      }
    }

    public static VALBERIOEditionEnum VALBERIOEditionFromEditionString(this string edition)
    {
      switch (edition)
      {
        case "VALBERIOEd1":
          return VALBERIOEditionEnum.Edition1;
        case "VALBERIOEd2":
          return VALBERIOEditionEnum.Edition2;
        default:
          return VALBERIOEditionEnum.AllEditions;
      }
    }
  }
}
