using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;

namespace Valberio.Engine.Services.UndoRedo
{
    /// <summary>
    /// A command made of the commands recorded between the begin and the end of a transaction;
    /// undone and redone as one step.
    /// </summary>
    public class Transaction : CaexCommand
    {
        private readonly List<ICAEXCommand> _commands = [];

        public Transaction(XDocument document, string name)
        {
            CAEXDocument = CAEXDocument.Document(document);
            DisplayName = name;
        }

        public int Count => _commands.Count;

        public void Add(ICAEXCommand command) => _commands.Add(command);

        public override void Execute()
        {
            foreach (var command in _commands)
                command.Execute();
        }

        public override void UnExecute()
        {
            for (int i = _commands.Count - 1; i >= 0; i--)
                _commands[i].UnExecute();
        }
    }

    /// <summary>
    /// A transaction with the transaction begun at the same time in a related document; both are
    /// undone and redone as one step.
    /// </summary>
    public class MultiDocumentTransaction : Transaction
    {
        public MultiDocumentTransaction(XDocument document, string name) : base(document, name)
        {
        }

        public Transaction RelatedTransaction { get; set; }

        public override void Execute()
        {
            base.Execute();
            RelatedTransaction?.Execute();
        }

        public override void UnExecute()
        {
            RelatedTransaction?.UnExecute();
            base.UnExecute();
        }
    }
}
