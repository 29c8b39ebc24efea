/*
 * Bundles a count with an array of timestamped-command stacks.
 */
using System.Collections.Generic;

namespace Valberio.Engine.Services
{
    public struct CountStackTuple
    {
        public CountStackTuple(int count, Stack<CommandTimeStampTuple>[] stack)
        {
            Stack = stack;
            Count = count;
        }

        /// <summary>
        /// Struct copies share this array; only its reference is copied.
        /// </summary>
        public Stack<CommandTimeStampTuple>[] Stack;

        public int Count;
    }
}
