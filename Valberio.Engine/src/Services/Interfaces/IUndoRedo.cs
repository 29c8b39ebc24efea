using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Undo and redo of document changes, with transactions; PropertyChanged reports CanUndo and CanRedo.
/// </summary>
public interface IUndoRedo : IAMLService, IXMLDocumentRegistry, INotifyPropertyChanged
{
    /// <summary>Begins a transaction in the document, and a related one in relatedDocument if given.</summary>
    bool BeginTransaction(CAEXDocument document, string name = "", CAEXDocument relatedDocument = null);

    /// <summary>True if the document has a command to redo.</summary>
    bool CanRedo(CAEXDocument document);

    /// <summary>True if the document has a command to undo.</summary>
    bool CanUndo(CAEXDocument document);

    /// <summary>Empties the stacks of the document.</summary>
    void ClearStacks(CAEXDocument document);

    /// <summary>Ends the innermost open transaction of the document.</summary>
    bool EndTransaction(CAEXDocument document);

    /// <summary>Time of the top command of the undo stack, or of the redo stack if undo is false.</summary>
    DateTime LastModificationDate(CAEXDocument document, bool undo = true);

    /// <summary>Stops recording for the document, or for all documents if null.</summary>
    void Pause(CAEXDocument document = null);

    /// <summary>Records a command for undo.</summary>
    void PushCommand(ICAEXCommand cmd);

    /// <summary>Executes the last undone command of the document again.</summary>
    void Redo(CAEXDocument document);

    /// <summary>Names of the commands on the redo stack, top first.</summary>
    IEnumerable<string> RedoActions(CAEXDocument document);

    /// <summary>Removes all recorded commands.</summary>
    void RemoveCommands();

    /// <summary>Resumes recording for the document, or for all documents if null.</summary>
    void Resume(CAEXDocument document = null);

    /// <summary>Reverts the last command of the document.</summary>
    void Undo(CAEXDocument document);

    /// <summary>Names of the commands on the undo stack, top first.</summary>
    IEnumerable<string> UndoActions(CAEXDocument document);
}
