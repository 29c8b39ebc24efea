/*
 * Tests an undo/redo service that is registered globally for each test and unregistered in a
 * finally block. Each test builds a small CAEX document and clears the history left by building
 * it. It then edits the document and compares serialized XML snapshots after each undo and redo.
 * The tests also check the lists of undo and redo actions, nested and multi-document transactions,
 * pausing, and restoring removed elements together with their links. The shared ServiceLocator
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.Services;
using Xunit;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class UndoRedoTests
{
    /// <summary>
    /// A document with IH/{A (attribute "len"), B, C}; the building edits are cleared from the history.
    /// </summary>
    private static (CAEXDocument doc, InstanceHierarchyType ih) Build(UndoRedoService service)
    {
        var doc = CAEXDocument.New_CAEXDocument();
        var ih = doc.CAEXFile.InstanceHierarchy.Append("IH");
        ih.InternalElement.Append("A").Attribute.Append("len");
        ih.InternalElement.Append("B");
        ih.InternalElement.Append("C");
        // The appends above are recorded, so CanUndo must be true here; this shows recording is
        // active before the tests rely on it.
        Assert.True(service.CanUndo(doc));
        // Each test then starts with an empty history, so counts and action lists reflect only its
        // own edits.
        service.ClearStacks(doc);
        Assert.False(service.CanUndo(doc));
        return (doc, ih);
    }

    /// <summary>
    /// Returns the child names in document order, so tests can check where a removed element comes
    /// back.
    /// </summary>
    private static string[] Names(InstanceHierarchyType ih) => ih.InternalElement.Select(e => e.Name).ToArray();

    [Fact]
    public void Edits_AreUndoneAndRedoneStepByStep()
    {
        var service = UndoRedoService.Register();
        try
        {
            var (doc, ih) = Build(service);
            var a = ih.InternalElement["A"];
            // states[0] is the document before any edit; after the four edits below, states[i] is
            // the snapshot after edit i.
            var states = new List<string> { doc.XDocument.ToString() };

            a.Name = "A2";
            states.Add(doc.XDocument.ToString());
            var child = a.InternalElement.Append("Child");
            states.Add(doc.XDocument.ToString());
            a.Attribute["len"].Value = "5";
            states.Add(doc.XDocument.ToString());
            ih.InternalElement["B"].Remove();
            states.Add(doc.XDocument.ToString());

            // The undo list is newest first. Setting a value on an attribute that had none is
            // recorded as "Add Value".
            Assert.Equal(["Remove InternalElement", "Add Value", "Add InternalElement", "Set Name"], service.UndoActions(doc));
            Assert.Empty(service.RedoActions(doc));
            // With no second argument the date comes from the undo history. With false it comes
            // from the redo history, which is still empty here, so the result is
            // default(DateTime).
            Assert.Equal(DateTime.Today, service.LastModificationDate(doc).Date);
            Assert.Equal(default, service.LastModificationDate(doc, false));

            // The loop runs i = 4 down to 1. The first undo must reproduce states[3], the document
            // before B was removed, and the last must reproduce states[0].
            for (int i = states.Count - 1; i > 0; i--)
            {
                service.Undo(doc);
                Assert.Equal(states[i - 1], doc.XDocument.ToString());
            }
            Assert.False(service.CanUndo(doc));
            Assert.Equal("A", a.Name);
            Assert.Null(a.Attribute["len"].Value);
            // After undoing everything, the redo list holds the same four steps, oldest first,
            // which is the order Redo replays them.
            Assert.Equal(["Set Name", "Add InternalElement", "Add Value", "Remove InternalElement"], service.RedoActions(doc));
            Assert.Equal(DateTime.Today, service.LastModificationDate(doc, false).Date);

            // Each redo must reproduce exactly the snapshot taken after the matching edit.
            for (int i = 1; i < states.Count; i++)
            {
                service.Redo(doc);
                Assert.Equal(states[i], doc.XDocument.ToString());
            }
            Assert.False(service.CanRedo(doc));
            // Redo reattaches the same child node object to A rather than a fresh element.
            Assert.Same(a.Node, child.Node.Parent);
            Assert.Equal(["A2", "C"], Names(ih));

            // a new edit after an undo drops the redo history
            service.Undo(doc);
            Assert.True(service.CanRedo(doc));
            // The undo list has 4 entries: the three steps left after the undo plus this new Set
            // Name.
            a.Name = "A3";
            Assert.False(service.CanRedo(doc));
            Assert.Equal(4, service.UndoActions(doc).Count());

            // Clearing the commands empties the history, so nothing remains to undo.
            service.RemoveCommands();
            Assert.False(service.CanUndo(doc));
        }
        finally
        {
            UndoRedoService.UnRegister();
        }
    }

    [Fact]
    public void Transaction_IsUndoneAndRedoneAsOneStep()
    {
        var service = UndoRedoService.Register();
        try
        {
            var (doc, ih) = Build(service);
            var a = ih.InternalElement["A"];
            var before = doc.XDocument.ToString();

            // Transactions nest. Edits made while the outer transaction is open are gathered into
            // one step named "Batch".
            Assert.True(service.BeginTransaction(doc, "Batch"));
            a.Name = "N";
            a.InternalElement.Append("Child");
            Assert.True(service.BeginTransaction(doc, "Inner"));
            ih.InternalElement["B"].Remove();
            a.Remove();
            Assert.True(service.EndTransaction(doc));
            // Ending the inner transaction publishes nothing while the outer one is still open, so
            // the undo stack stays empty.
            Assert.False(service.CanUndo(doc));
            Assert.True(service.EndTransaction(doc));
            var after = doc.XDocument.ToString();

            // The rename, the append and both removals come back as a single step.
            Assert.Equal(["Batch"], service.UndoActions(doc));
            service.Undo(doc);
            Assert.Equal(before, doc.XDocument.ToString());
            Assert.False(service.CanUndo(doc));
            service.Redo(doc);
            Assert.Equal(after, doc.XDocument.ToString());
            Assert.Equal(["C"], Names(ih));

            // an empty transaction leaves no step; an end without a begin is an error
            Assert.True(service.BeginTransaction(doc, "Empty"));
            // EndTransaction returns false when no edit happened, and no step is added.
            Assert.False(service.EndTransaction(doc));
            Assert.Equal(["Batch"], service.UndoActions(doc));
            // Ending when no transaction is open throws.
            Assert.Throws<InvalidOperationException>(() => service.EndTransaction(doc));
        }
        finally
        {
            UndoRedoService.UnRegister();
        }
    }

    [Fact]
    public void PausedEdit_IsNotRecorded()
    {
        var service = UndoRedoService.Register();
        try
        {
            var (doc, ih) = Build(service);
            var a = ih.InternalElement["A"];
            a.Name = "Recorded";

            // pauses of one document nest, and keep its history
            service.Pause(doc);
            service.Pause(doc);
            // P1 and P2 are both made while at least one of the two pauses is still active, so
            // neither is recorded.
            a.Name = "P1";
            service.Resume(doc);
            a.Name = "P2";
            service.Resume(doc);
            // Only the earlier "Recorded" rename is on the history.
            Assert.Equal(["Set Name"], service.UndoActions(doc));

            // a pause without a document stops recording for all
            service.Pause();
            a.Name = "P3";
            service.Resume();
            Assert.Equal(["Set Name"], service.UndoActions(doc));

            a.Name = "After";
            // Only "After" joins the history, giving two steps.
            Assert.Equal(2, service.UndoActions(doc).Count());
            service.Undo(doc);
            // Undo restores the value present just before the recorded edit (P3), not "Recorded",
            // because the paused renames stay in the document.
            Assert.Equal("P3", a.Name);
        }
        finally
        {
            UndoRedoService.UnRegister();
        }
    }

    [Fact]
    public void UndoOfRemoval_RestoresElementAtItsPlace()
    {
        var service = UndoRedoService.Register();
        try
        {
            var (doc, ih) = Build(service);
            // The node is kept so the test can check that undo reinserts the same XElement.
            var b = ih.InternalElement["B"].Node;

            ih.InternalElement["B"].Remove();
            Assert.Equal(["A", "C"], Names(ih));

            service.Undo(doc);
            Assert.Equal(["A", "B", "C"], Names(ih));
            // The removed element returns between A and C as the very same node.
            Assert.Same(b, ih.InternalElement["B"].Node);

            // the links to a removed element go with it, in the same step
            var parent = ih.InternalElement["C"];
            var x = parent.InternalElement.Append("X");
            var y = parent.InternalElement.Append("Y");
            // The link connects an interface of X with an interface of Y.
            var link = parent.InternalLink.Append("L");
            link.AInterface = x.ExternalInterface.Append("x");
            link.BInterface = y.ExternalInterface.Append("y");
            var before = doc.XDocument.ToString();
            x.Remove();
            // Removing X also removed the link that pointed at its interface.
            Assert.Empty(parent.InternalLink);
            // The newest undo step is the removal itself, so dropping the link is not a separate
            // step.
            Assert.Equal(["Remove InternalElement"], service.UndoActions(doc).Take(1));
            service.Undo(doc);
            Assert.Equal(before, doc.XDocument.ToString());
            // After undo, the link's A side resolves again to the restored X.
            Assert.Same(x.Node, link.AInterface.CAEXParent.Node);
        }
        finally
        {
            UndoRedoService.UnRegister();
        }
    }

    [Fact]
    public void TransactionWithRelatedDocument_IsOneStepInBoth()
    {
        var service = UndoRedoService.Register();
        try
        {
            var (doc1, ih1) = Build(service);
            // Two independent documents, each with a cleared history.
            var (doc2, ih2) = Build(service);
            var before = (doc1.XDocument.ToString(), doc2.XDocument.ToString());

            // doc2 is passed as a related document, so its edits join the transaction opened on
            // doc1.
            Assert.True(service.BeginTransaction(doc1, "Multi", doc2));
            ih1.InternalElement["A"].Name = "A1";
            ih2.InternalElement["B"].Name = "B2";
            Assert.True(service.EndTransaction(doc1));
            var after = (doc1.XDocument.ToString(), doc2.XDocument.ToString());

            // One undo on doc1 reverts the edits in both documents.
            service.Undo(doc1);
            Assert.Equal(before, (doc1.XDocument.ToString(), doc2.XDocument.ToString()));
            service.Redo(doc1);
            Assert.Equal(after, (doc1.XDocument.ToString(), doc2.XDocument.ToString()));

            // the related transaction is closed: a later edit in doc2 is a step of doc2
            ih2.InternalElement["C"].Name = "C2";
            // doc2 holds exactly one step, this rename, so the B2 rename from the transaction was
            // not added to doc2's own history.
            Assert.Equal(["Set Name"], service.UndoActions(doc2));
        }
        finally
        {
            UndoRedoService.UnRegister();
        }
    }
}
