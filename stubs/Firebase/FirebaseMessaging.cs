// Stand-in for Firebase Cloud Messaging (Firebase is not here): token and message events; the host delivers messages.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        internal FirebaseMessage(IDictionary<string, string> data) => Data = data;
        public IDictionary<string, string> Data { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(FirebaseMessage message) => Message = message;
        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs { }

    public static class FirebaseMessaging
    {
        static EventHandler<MessageReceivedEventArgs> messageReceived;
        static readonly List<FirebaseMessage> pending = new List<FirebaseMessage>();

        static FirebaseMessaging() => EngineLoop.OnReset += () =>
        {
            lock (pending)
            {
                messageReceived = null;
                pending.Clear();
            }
        };

        // The SDK hands the registration token to a handler on a later frame.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add => EngineLoop.Post(() => value(null, new TokenReceivedEventArgs()));
            remove { }
        }

        // Messages that came before any handler was added are handed to the first one, as the SDK does.
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                lock (pending)
                {
                    messageReceived += value;
                    foreach (var message in pending) EngineLoop.Post(() => value(null, new MessageReceivedEventArgs(message)));
                    pending.Clear();
                }
            }
            remove { lock (pending) messageReceived -= value; }
        }

        // Called by the host: a push message with these data arrives; handlers get it on a later frame.
        public static void Deliver(IDictionary<string, string> data)
        {
            var message = new FirebaseMessage(new Dictionary<string, string>(data));
            lock (pending)
            {
                if (messageReceived == null) pending.Add(message);
                else
                {
                    var handlers = messageReceived;
                    EngineLoop.Post(() => handlers(null, new MessageReceivedEventArgs(message)));
                }
            }
        }
    }
}
