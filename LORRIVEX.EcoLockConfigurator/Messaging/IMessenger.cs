/*
 * Declares messaging keyed by message type and bus name, with the empty string as the default bus.
 */
namespace LORRIVEX.EcoLockConfigurator.Messaging
{
    public interface IMessenger
    {
        /// <summary>
        /// The auto mode settings register on the "globalConfigViewUpdate" bus this way.
        /// </summary>
        void Register<TMessage>(object recipient, Action<TMessage> callback, string bus = "");
        void Unregister<TMessage>(object recipient, string bus = "");
        void Send<TMessage>(TMessage message, string bus = "");
    }
}
