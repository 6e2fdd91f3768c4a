/*
 * Event data for SerialPortManager.SerialPortChanged. It says whether a port connected or
 * disconnected and gives the client for that port, both fixed at construction.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication
{
    public class SerialPortChangedEventArgs : EventArgs
    {
        public enum EventType
        {
            Connected,
            Disconnected
        }

        public SerialPortChangedEventArgs(EventType eventType, SerialPortClient serialPortClient)
        {
            Type = eventType;
            SerialPortClient = serialPortClient;
        }

        public EventType Type { get; }
        public SerialPortClient SerialPortClient { get; }
    }
}
