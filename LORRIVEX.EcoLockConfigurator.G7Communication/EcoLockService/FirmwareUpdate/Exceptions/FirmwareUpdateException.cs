/*
 * Exception for a firmware update that failed as a whole. It can wrap a reconnect failure in a
 * private field.
 */
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions
{
    [Serializable]
    public class FirmwareUpdateException : Exception
    {
        private LockDidNotReconnectException reconnectException;

        public FirmwareUpdateException() : base() { }

        /// <summary>
        /// The reconnect failure is kept only in the private field. It does not become
        /// InnerException, and no message is set.
        /// </summary>
        public FirmwareUpdateException(LockDidNotReconnectException reconnectException)
        {
            this.reconnectException = reconnectException;
        }

        public FirmwareUpdateException(string message) : base(message) { }

        public FirmwareUpdateException(string message, Exception innerException) : base(message, innerException) { }

        protected FirmwareUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
