using System;
using System.Collections.Generic;
using System.Linq;

namespace Messaging
{
    /// <summary>
    /// The suite's in-process message bus: a recipient registers a handler per message type, and
    /// every message sent is handed, on the sender's thread, to each handler registered for its type.
    /// </summary>
    public static class MessageBus
    {
        private class Registration
        {
            public object Recipient;
            public Type MessageType;
            public Action<object> Handler;
        }

        private static readonly List<Registration> Registrations = new List<Registration>();
        private static readonly object Sync = new object();

        public static void Receive<T>(object recipient, Action<T> handler)
        {
            lock (Sync)
                Registrations.Add(new Registration { Recipient = recipient, MessageType = typeof(T), Handler = m => handler((T)m) });
        }

        public static void Send<T>(T message)
        {
            Registration[] targets;
            var type = message == null ? typeof(T) : message.GetType();
            lock (Sync)
                targets = Registrations.Where(r => r.MessageType.IsAssignableFrom(type)).ToArray();
            foreach (var target in targets)
                target.Handler(message);
        }

        public static void UnRegister(object recipient)
        {
            lock (Sync)
                Registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient));
        }

        public static void UnRegister<T>(object recipient)
        {
            lock (Sync)
                Registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient) && r.MessageType == typeof(T));
        }
    }
}
