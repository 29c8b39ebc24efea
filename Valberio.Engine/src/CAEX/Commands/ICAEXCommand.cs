namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     A recorded edit of a CAEX document that can be reversed and repeated.
    /// </summary>
    public interface ICAEXCommand
    {
        /// <summary>
        ///     Gets the document the command belongs to (null when the edited node has no document).
        /// </summary>
        CAEXDocument CAEXDocument { get; }

        /// <summary>
        ///     Gets a short name of the command for undo/redo lists.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        ///     Performs (or repeats) the edit.
        /// </summary>
        void Execute();

        /// <summary>
        ///     Reverses the edit done by <see cref="Execute"/>.
        /// </summary>
        void UnExecute();
    }
}
