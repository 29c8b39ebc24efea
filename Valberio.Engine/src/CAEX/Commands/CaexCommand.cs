/*
 * Defines the abstract base for CAEX commands, which subclasses implement through Execute and
 * UnExecute. It also publishes process-wide changing and changed notifications. Each static On…
 * method first passes the event to the global subscribers and then to the command list of the
 * document carried in the args.
 */
using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    public abstract class CaexCommand : ICAEXCommand
    {
        /// <summary>
        /// These sources are static, so a subscriber receives events from every document and
        /// command rather than from a single instance.
        /// </summary>
        internal static readonly WeakEventSource<CAEXElementChangeEventArgs> ChangedSource = new WeakEventSource<CAEXElementChangeEventArgs>();
        internal static readonly WeakEventSource<CAEXElementChangeEventArgs> ChangingSource =
            new WeakEventSource<CAEXElementChangeEventArgs>();

        public static event EventHandler<CAEXElementChangeEventArgs> CAEXElementChangedEvent
        {
            add => ChangedSource.Subscribe(value);
            remove => ChangedSource.Unsubscribe(value);
        }

        public static event EventHandler<CAEXElementChangeEventArgs> CAEXElementChangingEvent
        {
            add => ChangingSource.Subscribe(value);
            remove => ChangingSource.Unsubscribe(value);
        }

        public CAEXDocument CAEXDocument { get; internal set; }

        /// <summary>
        /// While this is true, both On… methods return before notifying anyone, and because it is
        /// static it mutes every document at once.
        /// </summary>
        internal static bool IsSilent { get; set; }

        public string DisplayName { get; protected init; }

        public XDocument XDocument { get; }

        public static void OnCAEXElementChangedEvent(XDocument document, CAEXElementChangeEventArgs args)
        {
            if (document == null || IsSilent)
                return;

            ChangedSource.Raise(document, args);
            // This step is skipped when args carries no CAEXDocument, so only the global
            // subscribers above hear the change.
            args.CAEXDocument?.Commands.RaiseChange(args);
        }

        public static void OnCAEXElementChangingEvent(XDocument document, CAEXElementChangeEventArgs args)
        {
            if (document == null || IsSilent)
                return;

            // The order matches the changed path: global subscribers first, then the document's
            // own command list.
            ChangingSource.Raise(document, args);
            args.CAEXDocument?.Commands.RaiseChanging(args);
        }

        // 子类必须实现方法
        public abstract void Execute();

        public abstract void UnExecute();
    }
}
