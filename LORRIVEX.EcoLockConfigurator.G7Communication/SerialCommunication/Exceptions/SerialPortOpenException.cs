/*
 * Exception raised when a serial port cannot be opened. It can carry the name of the port that
 * failed.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions
{
    public class SerialPortOpenException : Exception
    {
        /// <summary>
        /// Set only by the constructor that takes a port argument. It stays null for the other
        /// constructors.
        /// </summary>
        public string Port { get; }

        public SerialPortOpenException(string message, string port, Exception innerException) : base(message, innerException)
        {
            Port = port;
        }

        public SerialPortOpenException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SerialPortOpenException()
        {
        }

        public SerialPortOpenException(string message) : base(message)
        {
        }
    }
}
