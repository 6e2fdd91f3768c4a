using System;

namespace LORRIVEX.EcoLockConfigurator.Messaging
{
    /// <summary>
    /// A registered callback that holds its recipient only weakly, so a subscription does not keep
    /// the recipient alive.
    /// </summary>
    public abstract class MessageAction
    {
        public WeakReference Recipient { get; protected set; }
        /// <summary>
        /// Returns false when the recipient is gone, so the caller can drop the entry.
        /// </summary>
        public abstract bool Execute(object message);
    }

    public class MessageAction<T> : MessageAction
    {
        /// <summary>
        /// Keeps the action only as long as the recipient lives, also when the action is a method of
        /// the recipient or a lambda that captures it.
        /// </summary>
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Action<T>> _action = new();

        public MessageAction(object recipient, Action<T> action)
        {
            // Using WeakReferences lets us keep track of subscription channels without
            // holding a strong reference to those channels...
            _action.Add(recipient, action);
            Recipient = new WeakReference(recipient);
        }

        /// <summary>
        /// Calls the action that is passed in from the Messenger
        /// </summary>
        /// <param name="message">The message, which is cast to the type of message we are excuting</param>
        public override bool Execute(object message)
        {
            if (message is T)
            {
                T typedMessage = (T)message;

                // A collected recipient makes this return false instead of calling into an object
                // that no longer exists.
                if (Recipient?.Target is object target && _action.TryGetValue(target, out var action) && action != null)
                {
                    action(typedMessage);
                    return true;
                }

                return false;
            }
            else
            {
                // Only a message of type T may reach this action; any other type is a routing
                // error, not a dead recipient.
                throw new InvalidCastException("wrong message type");
            }
        }
    }
}
