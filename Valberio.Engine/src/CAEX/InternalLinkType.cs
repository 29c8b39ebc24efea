using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InternalLink between two external interfaces. A partner is referenced by the interface ID
/// (CAEX 3.0) or by "ID of the owner:interface name" (CAEX 2.15).
/// </summary>
public class InternalLinkType : CAEXObject
{
    internal static readonly Func<XElement, InternalLinkType> Constructor = n => new InternalLinkType(n);

    public InternalLinkType(XElement node) : base(node)
    {
    }

    public string RefPartnerSideA
    {
        get => GetXAttributeValue("RefPartnerSideA");
        set
        {
            if (RefPartnerSideA == value)
                return;
            SetXAttributeValue("RefPartnerSideA", value);
            RaisePropertyChanged(nameof(RefPartnerSideA));
        }
    }

    public string RefPartnerSideB
    {
        get => GetXAttributeValue("RefPartnerSideB");
        set
        {
            if (RefPartnerSideB == value)
                return;
            SetXAttributeValue("RefPartnerSideB", value);
            RaisePropertyChanged(nameof(RefPartnerSideB));
        }
    }

    /// <summary>
    /// The interface of side A, null when the reference does not resolve.
    /// </summary>
    public ExternalInterfaceType AInterface
    {
        get => PartnerInterface("RefPartnerSideA");
        set => RefPartnerSideA = PartnerReference(value);
    }

    /// <summary>
    /// The interface of side B, null when the reference does not resolve.
    /// </summary>
    public ExternalInterfaceType BInterface
    {
        get => PartnerInterface("RefPartnerSideB");
        set => RefPartnerSideB = PartnerReference(value);
    }

    /// <summary>
    /// The system unit class or internal element that owns the interface of side A.
    /// </summary>
    public SystemUnitClassType ASystemUnitClass => PartnerClass("RefPartnerSideA");

    /// <summary>
    /// The system unit class or internal element that owns the interface of side B.
    /// </summary>
    public SystemUnitClassType BSystemUnitClass => PartnerClass("RefPartnerSideB");

    /// <summary>
    /// True when both partners and their owners resolve.
    /// </summary>
    public bool IsDefined =>
        AInterface != null && ASystemUnitClass != null && BInterface != null && BSystemUnitClass != null;

    private ExternalInterfaceType PartnerInterface(string side) =>
        Node?.Attribute(side) is XAttribute reference
            ? reference.InterfaceFromInternalLinkAttribute()?.CreateCAEXWrapper() as ExternalInterfaceType
            : null;

    private SystemUnitClassType PartnerClass(string side)
    {
        if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15)
            return PartnerInterface(side)?.AssociatedObject as SystemUnitClassType;
        var id = CAEXPathBuilder.InternalElementIDInInternalLinkReference(GetXAttributeValue(side) ?? "", out _);
        return string.IsNullOrEmpty(id) ? null : ServiceLocator.QueryService.FindByID(CAEXDocument, id) as SystemUnitClassType;
    }

    private string PartnerReference(ExternalInterfaceType externalInterface) =>
        externalInterface == null ? null
        : CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 ? $"{externalInterface.AssociatedObject?.ID}:{externalInterface.Name}"
        : externalInterface.ID;
}
