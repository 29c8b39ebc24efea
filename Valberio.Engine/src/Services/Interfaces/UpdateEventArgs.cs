using System;
using System.Xml.Linq;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Describes one rewritten reference.
/// </summary>
public class UpdateEventArgs : EventArgs
{
    /// <summary>Creates the event data.</summary>
    public UpdateEventArgs(XElement referencedElement, CAEXReference reference, string oldValue, string newValue)
    {
        ReferencedElement = referencedElement;
        Reference = reference;
        OldValue = oldValue;
        NewValue = newValue;
    }

    /// <summary>The element that is referenced.</summary>
    public XElement ReferencedElement { get; }

    /// <summary>The reference that was rewritten.</summary>
    public CAEXReference Reference { get; }

    /// <summary>The reference value before the update.</summary>
    public string OldValue { get; }

    /// <summary>The reference value after the update.</summary>
    public string NewValue { get; }
}
