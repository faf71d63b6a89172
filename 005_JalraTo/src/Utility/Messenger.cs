using System;
using System.Collections.Generic;

namespace JalraTo.Utility
{
    /// <summary>
    /// Keeps, for each message type, the recipients registered for it and the action each runs.
    /// </summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<(object Recipient, Delegate Action)>> _registrations = new Dictionary<Type, List<(object, Delegate)>>();

        public void Register<T>(object recipient, Action<T> action)
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(typeof(T), out var list))
                {
                    _registrations[typeof(T)] = list = new List<(object, Delegate)>();
                }
                list.Add((recipient, action));
            }
        }
    }
}
