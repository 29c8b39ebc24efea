using System.Collections.Generic;
using Valberio.Engine.CAEX;
using Valberio.Engine.ValberioObjects;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Validates documents and repairs findings; the service is registered under this interface.
/// </summary>
public interface IValidator : IAMLService
{
    /// <summary>Checks that the ID (or the object's own ID if empty) is unique in the document.</summary>
    (bool validationResult, string message) IDValidation(CAEXObject caexObject, string ID);

    /// <summary>Checks that the name is allowed for the object.</summary>
    (bool result, string? validationInformation) NameValidation(CAEXObject caexObject, string name);

    /// <summary>Applies the repair options of the finding; true if something was repaired.</summary>
    bool Repair(IValidationResult validationResult);

    /// <summary>All findings of the document.</summary>
    IEnumerable<IValidationResult> ValidateAll(CAEXDocument document, bool generateLongDescription = false);

    /// <summary>All findings of the document, with external files checked against the container.</summary>
    IEnumerable<IValidationResult> ValidateAll(CAEXDocument document, QuaviFenContainer container, bool generateLongDescription = false);

    /// <summary>All findings of the document without the strict ID checks.</summary>
    IEnumerable<IValidationResult> ValidateAllWithoutStrictID(CAEXDocument document, QuaviFenContainer? container = null, bool generateLongDescription = false);

    /// <summary>Findings on alias references only.</summary>
    IEnumerable<IValidationResult> ValidateAliasReferences(CAEXDocument document, bool generateLongDescription = false);
}
