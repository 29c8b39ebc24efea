using System.Diagnostics.CodeAnalysis;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// One reference held by an element: the attribute (or value) that refers to another object.
/// </summary>
public interface ICAEXReference
{
    /// <summary>The wrapper of the referencing element.</summary>
    CAEXBasicObject CaexObject { get; }

    /// <summary>Name of the attribute that holds the reference; empty or "Value" for the element value.</summary>
    string ReferenceAttributeName { get; }

    /// <summary>The reference text.</summary>
    string ReferenceAttributeValue { get; }

    /// <summary>Writes a new reference text.</summary>
    void SetValue([AllowNull] string value);
}
