/*
 * Exception for serial writes that throw, or that leave bytes unsent in the output buffer after
 * the drain wait.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions
{
    public class SerialPortWriteException : Exception
    {
        public SerialPortWriteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SerialPortWriteException()
        {
        }

        public SerialPortWriteException(string message) : base(message)
        {
        }
    }
}
