/*
 * Counts how often delegates are subscribed, unsubscribed and invoked, keyed by target type and
 * method, and writes those counts to a text file. The shared Instance holds one dictionary that
 * AddHandler, RemoveHandler and AddCall update and Print reads. Calls to all four methods are
 * compiled out unless the calling code defines the symbol Debug.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Valberio.Engine.CAEX.Commands
{
    internal class HandlerProtokoll
    {
        internal static HandlerProtokoll Instance = new HandlerProtokoll();

        /// <summary>
        /// Separate delegate instances for the same method, on objects of the same type, share one
        /// entry.
        /// </summary>
        private readonly Dictionary<(Type type, MethodInfo method), (int Adds, int Removes, int Calls)> Protokoll =
            new Dictionary<(Type type, MethodInfo method), (int Adds, int Removes, int Calls)>();

        [Conditional("Debug")]
        internal void AddHandler(Delegate handler)
        {
            // The handler must be bound to an object, because its target's runtime type is part of
            // the key.
            var key = (type: handler.Target.GetType(), method: handler.GetMethodInfo());

            if (!Protokoll.TryGetValue(key, out var value))
            {
                value = (0, 0, 0);
                Protokoll.Add(key, value);
            }

            value.Adds++;
            // The counts are a value tuple, so the incremented copy has to be written back to take
            // effect.
            Protokoll[key] = value;
        }

        [Conditional("Debug")]
        internal void AddCall(Delegate handler)
        {
            var key = (type: handler.Target.GetType(), method: handler.GetMethodInfo());

            if (!Protokoll.TryGetValue(key, out var value))
            {
                value = (0, 0, 0);
                Protokoll.Add(key, value);
            }

            value.Calls++;
            Protokoll[key] = value;
        }

        [Conditional("Debug")]
        internal void RemoveHandler(Delegate handler)
        {
            var key = (type: handler.Target.GetType(), method: handler.GetMethodInfo());

            if (!Protokoll.TryGetValue(key, out var value))
            {
                value = (0, 0, 0);
                Protokoll.Add(key, value);
            }

            value.Removes++;
            Protokoll[key] = value;
        }

        [Conditional("Debug")]
        internal void Print()
        {
            // Each call replaces the file's earlier contents rather than appending to them.
            using (var streamWriter = new StreamWriter(@"C:\Users\Public\Tests\Handlers.txt"))
            {
                foreach (var kvp in Protokoll)
                {
                    streamWriter.WriteLine(
                        $"Type: {kvp.Key.type.Name} Method: {kvp.Key.method.Name} Subs: {kvp.Value.Adds} Unsubs: {kvp.Value.Removes} Calls: {kvp.Value.Calls}");
                }
            }
        }
    }
}
