using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRIVEX.EcoLockConfigurator.Messaging
{
    /// <summary>
    /// Routes messages by message type and bus name; the empty string is the default bus.
    /// </summary>
    public class Messenger : IMessenger
    {
        /// <summary>
        /// Keyed first by message type, then by bus name; each bus holds its callbacks in order of
        /// registration. Register, Unregister and Send lock this instance, as Send is also called
        /// from background work.
        /// </summary>
        Dictionary<Type, Dictionary<string, List<MessageAction>>> _observers = new();

        // Take the Observer (action) and save it along with the type of message its subscribing to
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Register<TMessage>(object recipient, Action<TMessage> callback, string bus = "")
        {
            var type = typeof(TMessage);

            // If the Observer type doesn't exist we need to create the message
            // channel "message board" to hold the new observer group.

            if (!_observers.ContainsKey(type))
            {
                _observers.Add(type, new());
            }

            // If the Observer(Bus) type doesn't exist we need to create the message
            // channel "message board" to hold the new observer group.

            if (!_observers[type].ContainsKey(bus))
            {
                _observers[type].Add(bus, new());
            }

            var messageAction = new MessageAction<TMessage>(recipient, callback);

            // Save the observer in the channel for the type of message its expecting
            _observers[type][bus].Add(messageAction);
        }

        // Stops the observer from monitoring for changes
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Unregister<TMessage>(object recipient, string bus = "")
        {
            var type = typeof(TMessage);

            // A type or bus that was never registered has nothing to remove.
            _observers.GetValueOrDefault(type)?.GetValueOrDefault(bus)?.RemoveAll(x => x.Recipient.Target == recipient);
        }

        // Alert all of the observers
        public void Send<TMessage>(TMessage message, string bus = "")
        {
            var type = typeof(TMessage);
            // Dead entries are collected here and removed after the loop, because removing them
            // during the foreach would break the enumeration.
            var deadRecipients = new List<MessageAction>();
            List<MessageAction> observers;

            // A type or bus with no registrations has nobody to alert. The callbacks run on a copy,
            // so a handler may register or unregister on the same type and bus.
            lock (this)
            {
                if (!_observers.TryGetValue(type, out var buses) || !buses.TryGetValue(bus, out observers))
                {
                    return;
                }
                observers = observers.ToList();
            }

            foreach (var recipient in observers)
            {
                var result = false;
                // Each callback runs on the UI thread, so handlers can update bound objects even
                // when Send is called from background work.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { result = recipient.Execute(message);});
                if (!result)
                {
                    deadRecipients.Add(recipient);
                }
            }

            // If the observer recieves no changes because they're gone then let them go.
            lock (this)
            {
                deadRecipients.ForEach(x => _observers[type][bus].Remove(x));
            }
        }
    }
}
