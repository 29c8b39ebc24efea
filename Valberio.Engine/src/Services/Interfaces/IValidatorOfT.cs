using System.Collections.Generic;
using Valberio.Engine.CAEX;
using Valberio.Engine.ValberioObjects;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// A validator with its own result type; the members of IValidator are served by the typed ones.
/// </summary>
public interface IValidator<T> : IValidator where T : class, IValidationResult
{
    /// <summary>Applies the repair options of the finding; true if something was repaired.</summary>
    bool Repair(T validation);

    /// <summary>All findings of the document.</summary>
    new IEnumerable<T> ValidateAll(CAEXDocument document, bool generateLongDescription = false);

    /// <summary>All findings of the document, with external files checked against the container.</summary>
    new IEnumerable<T> ValidateAll(CAEXDocument document, QuaviFenContainer container, bool generateLongDescription = false);

    /// <summary>All findings of the document without the strict ID checks.</summary>
    new IEnumerable<T> ValidateAllWithoutStrictID(CAEXDocument document, QuaviFenContainer? container = null, bool generateLongDescription = false);

    /// <summary>Findings on alias references only.</summary>
    new IEnumerable<T> ValidateAliasReferences(CAEXDocument document, bool generateLongDescription = false);

    bool IValidator.Repair(IValidationResult validationResult) => validationResult is T result && Repair(result);

    IEnumerable<IValidationResult> IValidator.ValidateAll(CAEXDocument document, bool generateLongDescription) =>
        ValidateAll(document, generateLongDescription);

    IEnumerable<IValidationResult> IValidator.ValidateAll(CAEXDocument document, QuaviFenContainer container, bool generateLongDescription) =>
        ValidateAll(document, container, generateLongDescription);

    IEnumerable<IValidationResult> IValidator.ValidateAllWithoutStrictID(CAEXDocument document, QuaviFenContainer? container, bool generateLongDescription) =>
        ValidateAllWithoutStrictID(document, container, generateLongDescription);

    IEnumerable<IValidationResult> IValidator.ValidateAliasReferences(CAEXDocument document, bool generateLongDescription) =>
        ValidateAliasReferences(document, generateLongDescription);
}
