/*
 * Pairs a command with its timestamp text in one value type.
 */
using Valberio.Engine.CAEX.Commands;

namespace Valberio.Engine.Services
{
    public struct CommandTimeStampTuple
    {
        public CommandTimeStampTuple(ICAEXCommand command, string timeStamp)
        {
            Command = command;
            TimeStamp = timeStamp;
        }

        public ICAEXCommand Command;

        /// <summary>
        /// Stored as given, unparsed and unchecked.
        /// </summary>
        public string TimeStamp;
    }
}
