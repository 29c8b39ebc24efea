using System.Xml.Linq;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// One finding of a validation.
/// </summary>
public interface IValidationResult
{
    /// <summary>The element that failed the validation.</summary>
    XElement Element { get; }

    /// <summary>The wrapper of the element.</summary>
    CAEXBasicObject CAEXElement { get; }

    /// <summary>The attribute that was validated.</summary>
    string ValidatedAttribute { get; }

    /// <summary>Short description of the finding.</summary>
    string ValidationInformation { get; }

    /// <summary>Long description of the finding.</summary>
    string LongDescription { get; }

    /// <summary>What a repair did.</summary>
    string RepairResult { get; }

    /// <summary>Checks the element again; true if it is valid now.</summary>
    bool ReValidate();
}
