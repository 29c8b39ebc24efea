using System.Xml.Linq;
using Valberio.Engine.Services;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An ExternalReference of a CAEX file: the Path of another document and the Alias by which
/// references into that document are prefixed ("alias@Lib/Class").
/// An external reference to another version of this document is marked by the attribute
/// Version="NewVersion" or "OldVersion", or Version="" when the direction is not known.
/// </summary>
public class ExternalReferenceType : CAEXBasicObject
{
    private const string VersionAttribute = "Version";
    private const string NewVersionValue = "NewVersion";
    private const string OldVersionValue = "OldVersion";

    public ExternalReferenceType(XElement externalReferenceNode) : base(externalReferenceNode)
    {
    }

    internal static Func<XElement, ExternalReferenceType> Constructor => n => new ExternalReferenceType(n);

    public string Path
    {
        get => GetXAttributeValue("Path");
        set
        {
            if (Path == value)
                return;
            SetXAttributeValue("Path", value);
            RaisePropertyChanged("Path");
        }
    }

    public string Alias
    {
        get => GetXAttributeValue("Alias");
        set
        {
            if (Alias == value)
                return;
            SetXAttributeValue("Alias", value);
            RaisePropertyChanged("Alias");
        }
    }

    /// <summary>
    /// The referenced document, loaded (or taken from the loaded ones) by the registered external
    /// reference resolver; null when there is no resolver or the document cannot be loaded.
    /// </summary>
    public CAEXDocument ExternalDocument =>
        ServiceLocator.ExternalReferenceResolverService?.LoadOrGetReferencedDocument(this).document;

    /// <summary>
    /// True when this references another version of this document.
    /// </summary>
    public bool IsVersionReference => Node?.Attribute(VersionAttribute) != null;

    /// <summary>
    /// True when this references a newer version of this document.
    /// </summary>
    public bool IsNewVersionReference => GetXAttributeValue(VersionAttribute) == NewVersionValue;

    /// <summary>
    /// True when this references an older version of this document.
    /// </summary>
    public bool IsOldVersionReference => GetXAttributeValue(VersionAttribute) == OldVersionValue;

    /// <summary>
    /// The direction of a version reference, "NewVersion" or "OldVersion"; null when this is no
    /// version reference or its direction is not known.
    /// </summary>
    public new string Version => IsNewVersionReference || IsOldVersionReference ? GetXAttributeValue(VersionAttribute) : null;

    /// <summary>
    /// Marks this as a reference to another version of this document.
    /// </summary>
    /// <param name="isNewVersion">True for a newer, false for an older version, null when not known.</param>
    public void MakeVersionReference(bool? isNewVersion)
    {
        SetXAttributeValue(VersionAttribute, isNewVersion switch
        {
            true => NewVersionValue,
            false => OldVersionValue,
            null => ""
        });
        RaisePropertyChanged(VersionAttribute);
    }
}
