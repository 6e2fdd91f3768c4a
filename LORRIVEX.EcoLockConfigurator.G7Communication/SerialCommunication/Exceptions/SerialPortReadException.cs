/*
 * Exception for failed or timed-out serial reads. SerialPortClient passes a TimeoutException as
 * the inner exception when no data arrives.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions
{
    public class SerialPortReadException : Exception
    {

        public SerialPortReadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SerialPortReadException()
        {
        }

        public SerialPortReadException(string message) : base(message)
        {
        }
    }
}
