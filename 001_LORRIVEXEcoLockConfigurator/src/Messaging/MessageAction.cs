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
        Action<T> _action;

        public MessageAction(object recipient, Action<T> action)
        {
            // Using WeakReferences lets us keep track of subscription channels without
            // holding a strong reference to those channels...
            _action = action;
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
                T messageType = (T)message;

                // A collected recipient makes this return false instead of calling into an object
                // that no longer exists.
                if (_action != null && Recipient != null && Recipient.IsAlive)
                {
                    _action(messageType);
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
