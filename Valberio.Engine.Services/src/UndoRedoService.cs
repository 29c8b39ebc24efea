using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Services.UndoRedo;
using Valberio.Engine.XML;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Services
{
	/// <summary>
	/// The UndoRedoService controls the communication with the commands of the CAEXDocument class, keeps track of the transactions and provides methods to manage the Undo-Redo mechanism.
	/// </summary>
	public class UndoRedoService : IUndoRedo
	{
		/// <summary>
		/// Index 1 of each per-document stack array; the undo stack is index 0 and open
		/// transactions are index 2.
		/// </summary>
		private const int RedoCommandStackNr = 1;
		private const int TransactionStackNr = 2;
		private const int UndoCommandStackNr = 0;

		/// <summary>
		/// Set only while a command is being unexecuted, so that the edits the undo itself makes
		/// are neither pushed as new commands nor able to open a transaction.
		/// </summary>
		private bool _isUndoInProgress;
		private bool _paused;
		private readonly Generique.DocumentReferenceDictionary<Stack<ValueTuple<ICAEXCommand, string>>[]> _documentStacks = new Generique.DocumentReferenceDictionary<Stack<ValueTuple<ICAEXCommand, string>>[]>();
		/// <summary>
		/// A document found here has its stacks parked together with a nesting count. While it is
		/// present, GetOrLoadStacks returns null, so every operation on that document does nothing.
		/// </summary>
		private readonly Generique.DocumentReferenceDictionary<ValueTuple<int, Stack<ValueTuple<ICAEXCommand, string>>[]>> _documentStacksPaused = new Generique.DocumentReferenceDictionary<ValueTuple<int, Stack<ValueTuple<ICAEXCommand, string>>[]>>();

		#region Constructors

		private UndoRedoService()
		{
			// Each document gets three stacks, created on first access: undo, redo and open
			// transactions, in the order of the index constants.
			_documentStacks.CreateNew = document => new[]
			{
				new Stack<(ICAEXCommand, string)>(),
				new Stack<(ICAEXCommand, string)>(),
				new Stack<(ICAEXCommand, string)>()
			};
		}

		#endregion Constructors

		#region Events

		/// <summary>
		/// Event is raised when a change of properties happens <see cref="PropertyChangedEventArgs"/>
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Properties

		/// <summary>
		/// Stored beside every command as a long time string with no date part.
		/// LastModificationDate parses it back, so the parsed value carries the current day.
		/// </summary>
		private static string Timestamp => DateTime.Now.ToLongTimeString();

		#endregion Properties

		#region Methods

		/// <summary>
		/// Registers the UndoRedoService instance into the service locator
		/// </summary>
		/// <returns> returns the new instance of the UndoRedoService </returns>
		public static UndoRedoService Register()
		{
			var result = new UndoRedoService();
			ServiceLocator.Register<IUndoRedo>(result);
			return result;
		}

		/// <summary>
		/// UnRegister the UndoRedoService from the service locator
		/// </summary>
		public static void UnRegister()
		{
			ServiceLocator.UnRegister<IUndoRedo>();
		}

		/// <summary>
		/// Begins a new transaction
		/// </summary>
		/// <param name="document">The CAEXDocument of the command</param>
		/// <param name="name">The name of the command</param>
		/// <param name="relatedDocument">the related document in which a related transaction is started</param>
		/// <returns>True if transaction was successfully begun</returns>
		public bool BeginTransaction(CAEXDocument document, string name = "", CAEXDocument relatedDocument = null)
		{
			if (document == null || _isUndoInProgress || _paused)
				return false;

			if (relatedDocument == null)
				return BeginTransaction(document, name) != null;

			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return false;

			// The outer transaction records the transaction begun in the related document. If that
			// document is null, paused or busy undoing, RelatedTransaction stays null, yet the
			// outer transaction is still begun.
			var transaction = new MultiDocumentTransaction(document.XDocument, name)

			{
				RelatedTransaction = BeginTransaction(relatedDocument, name)
			};

			documentStacks[TransactionStackNr].Push((transaction, Timestamp));
			return true;
		}

		/// <summary>
		/// Returns true if is there a redo action possible
		/// </summary>
		/// <param name="document">The CAEXDocument of the command</param>
		/// <returns>True if Redo is possible</returns>
		public bool CanRedo(CAEXDocument document)
		{
			return GetOrLoadStacks(document.XDocument)?[RedoCommandStackNr].Count > 0;
		}

		/// <summary>
		/// Returns true if is there a undo action possible
		/// </summary>
		/// <param name="document">The CAEXDocument of the command</param>
		/// <returns>True if Undo is possible</returns>
		public bool CanUndo(CAEXDocument document)
		{
			return GetOrLoadStacks(document.XDocument)?[UndoCommandStackNr].Count > 0;
		}

		/// <summary>
		/// Removes all stacks
		/// </summary>
		/// <param name="document">the CAEXDocument</param>
		public void ClearStacks(CAEXDocument document)
		{
			if (document == null)
				return;

			_documentStacks.Remove(document.XDocument);
		}

		/// <summary>
		/// Ends an transaction
		/// </summary>
		/// <returns>True if the ending was successful</returns>
		public bool EndTransaction(CAEXDocument document)
		{
			if (document == null || _paused)
				return false;

			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return false;

			// An EndTransaction without a matching BeginTransaction is a caller error and throws;
			// it is not treated as a failure return.
			if (documentStacks[TransactionStackNr].Count == 0)
				throw new InvalidOperationException("No matching Transaction Begin");

			var transaction = documentStacks[TransactionStackNr].Pop().Item1 as Transaction;
			// The transaction begun in a related document ends with this one and is undone with it.
			if (transaction is MultiDocumentTransaction { RelatedTransaction: Transaction related })
				GetOrLoadStacks(related.CAEXDocument.XDocument)?[TransactionStackNr].TryPop(out _);
			// The transaction has already been popped, so an empty one is discarded and leaves no
			// undo entry. The redo stack is also left as it was.
			if (transaction == null || transaction.Count == 0)
				return false;

			documentStacks[RedoCommandStackNr].Clear();

			// A nested transaction becomes a single command inside the enclosing open transaction.
			// Only the outermost one reaches the undo stack, so one Undo reverts the whole group.
			if (documentStacks[TransactionStackNr].Count > 0 &&
				documentStacks[TransactionStackNr].Peek().Item1 is Transaction surroundingTransaction)
			{
				surroundingTransaction.Add(transaction);
			}
			else
			{
				documentStacks[UndoCommandStackNr].Push((transaction, Timestamp));
			}

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
			return true;
		}

		/// <summary>
		/// Calculates the  last modification date time of the top command of the undo-/redo stacks of the CAEXDocument
		/// </summary>
		/// <param name="document">the undo-/redo stacks which have to be checked for</param>
		/// <param name="undo">true for the undo stack, else the redo stack</param>
		public DateTime LastModificationDate(CAEXDocument document, bool undo = true)
		{
			// Both operands are always evaluated because these are non-short-circuit operators. A
			// failed parse yields DateTime.MinValue, which is also what an empty stack returns.
			if (CanUndo(document) & undo)
			{
				DateTime.TryParse(GetOrLoadStacks(document.XDocument)?[UndoCommandStackNr].Peek().Item2, out var undoTime);
				return undoTime;
			}

			// Reached when undo is true but there is nothing to undo, or when undo is false and
			// there is nothing to redo; both cases return the default date.
			if (!CanRedo(document) | undo)
			{
				return new DateTime();
			}

			DateTime.TryParse(GetOrLoadStacks(document.XDocument)?[RedoCommandStackNr].Peek().Item2, out var redoTime);
			return redoTime;
		}

		/// <summary>
		/// Pause the commandpushing
		/// </summary>
		/// <param name="document"></param>
		public void Pause(CAEXDocument document = null)
		{
			if (document == null)
			{
				_paused = true;
				return;
			}

			// The stacks are moved out of the active table, not cleared, so that Resume can
			// restore the same history.
			var stacks = GetOrLoadStacks(document.XDocument);
			if (stacks != null)
				_documentStacks.Remove(document.XDocument);

			if (!_documentStacksPaused.IsLoaded(document.XDocument))
			{
				// Pauses nest. Two Pause calls need two Resume calls before recording starts
				// again.
				_documentStacksPaused[document.XDocument] = (1, stacks);
			}
			else
			{
				var result = _documentStacksPaused[document.XDocument];
				_documentStacksPaused[document.XDocument] = (result.Item1 + 1, result.Item2);
			}
		}

		/// <summary>
		/// Pushes a command to the undo queue
		/// </summary>
		/// <param name="cmd">The command to be pushed</param>
		public void PushCommand(ICAEXCommand cmd)
		{
			if (cmd.CAEXDocument == null || _isUndoInProgress || _paused)
				return;

			var documentStacks = GetOrLoadStacks(cmd.CAEXDocument.XDocument);
			if (documentStacks == null)
				return;

			// An open transaction collects the command. Only a Transaction may be on top, because
			// the cast throws otherwise.
			if (documentStacks[TransactionStackNr].Count > 0)
				((Transaction)documentStacks[TransactionStackNr].Peek().Item1).Add(cmd);
			else
				documentStacks[UndoCommandStackNr].Push((cmd, Timestamp));

			// Any new edit makes the redo history invalid.
			documentStacks[RedoCommandStackNr].Clear();

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
		}

		/// <summary>
		/// Redos the last undone action
		/// </summary>
		/// <param name="document">The CAEXDocument of the command</param>
		public void Redo(CAEXDocument document)
		{
			if (document == null ||
			    !CanRedo(document))
			{
				return;
			}

			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return;

			var cmd = documentStacks[RedoCommandStackNr].Pop();
			// Redo is not flagged as in progress, unlike undo. It relies on recording being
			// prevented elsewhere while the command executes.
			cmd.Item1.Execute();

			documentStacks[UndoCommandStackNr].Push(cmd);

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
		}

		/// <summary>
		/// Gets the name of all commands in the redo stack from top to bottom
		/// </summary>
		/// <param name="document">The CAEXDocument for which to get the command information</param>
		public IEnumerable<string> RedoActions(CAEXDocument document)
		{
			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return null;

			return documentStacks[RedoCommandStackNr].Select(cmd => cmd.Item1.DisplayName ?? cmd.Item1.GetType().Name);
		}

		/// <summary>
		/// Removes all commands
		/// </summary>
		public void RemoveCommands()
		{
			// Clears the contents of every active document's stacks while keeping the stack
			// arrays. It also forgets any paused entry under the same key.
			foreach (var stacks in _documentStacks)
			{
				_documentStacksPaused.Remove(stacks.Key);
				ClearStack(stacks.Value);
			}

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
		}

		/// <inheritdoc />
		public void RemoveDocument(XDocumentWrapper document)
		{
			_documentStacks.RemoveFromTable(document.XDocument, ClearStack);
			_documentStacksPaused.RemoveFromTable(document.XDocument, ClearStackPaused);
		}

		/// <summary>
		/// Resume the command pushing
		/// </summary>
		/// <param name="document"></param>
		public void Resume(CAEXDocument document = null)
		{
			if (document == null)
			{
				_paused = false;
				return;
			}

			// If the document was never paused, this returns a tuple whose stacks are null, and
			// the method returns without doing anything.
			var stacks = _documentStacksPaused.GetOrLoadValue(document.XDocument);
			if (stacks.Item2 == null)
				return;

			// Only the last outstanding Resume puts the stacks back. For example, a count of 3
			// becomes 2 and the stacks stay parked.
			if (stacks.Item1 == 1)
			{
				_documentStacks[document.XDocument] = stacks.Item2;
				_documentStacksPaused.Remove(document.XDocument);
			}
			else
			{
				_documentStacksPaused[document.XDocument] = (stacks.Item1 - 1, stacks.Item2);
			}
		}

		/// <summary>
		/// Undo the last action
		/// </summary>
		/// <param name="document">The CAEXDocument of the command</param>
		public void Undo(CAEXDocument document)
		{
			if (document == null)
				return;

			if (!CanUndo(document))
			{
				return;
			}

			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return;

			// The command is popped before it is unexecuted. If UnExecute throws, the command is
			// lost and the in-progress flag stays set.
			var cmd = documentStacks[UndoCommandStackNr].Pop();
			_isUndoInProgress = true;
			cmd.Item1.UnExecute();
			_isUndoInProgress = false;

			documentStacks[RedoCommandStackNr].Push(cmd);

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
		}

		/// <summary>
		/// Gets the name of all commands in the undo stack from top to bottom
		/// </summary>
		public IEnumerable<string> UndoActions(CAEXDocument document)
		{
			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return null;

			return documentStacks[UndoCommandStackNr].Select(cmd => cmd.Item1.DisplayName ?? cmd.Item1.GetType().Name);
		}

		#endregion Methods

		private Transaction BeginTransaction(CAEXDocument document, string name = "")
		{
			if (document == null || _isUndoInProgress || _paused)
				return null;

			var documentStacks = GetOrLoadStacks(document.XDocument);
			if (documentStacks == null)
				return null;

			var transaction = new Transaction(document.XDocument, name);

			documentStacks[TransactionStackNr].Push((transaction, Timestamp));
			return transaction;
		}

		/// <summary>
		/// Empties all three stacks of one document but keeps the array, so a reference to it stays
		/// usable.
		/// </summary>
		private void ClearStack(Stack<ValueTuple<ICAEXCommand, string>>[] stack)
		{
			foreach (var substack in stack)
			{
				substack.Clear();
			}
		}

		private void ClearStackPaused(ValueTuple<int, Stack<ValueTuple<ICAEXCommand, string>>[]> stack)
		{
			ClearStack(stack.Item2);
		}

		/// <summary>
		/// Returns null for a paused document, and callers take null to mean "ignore". Otherwise it
		/// creates the stacks on first access.
		/// </summary>
		private Stack<ValueTuple<ICAEXCommand, string>>[] GetOrLoadStacks(XDocument doc)
		{
			if (doc == null)
				return null;

			return _documentStacksPaused.IsLoaded(doc) ? null : _documentStacks.GetOrLoadValue(doc);
		}
	}
}
