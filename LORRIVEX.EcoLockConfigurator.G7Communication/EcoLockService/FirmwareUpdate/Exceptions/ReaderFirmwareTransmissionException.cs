/*
 * Internal exception that DoReaderFirmwareUpdateAsync throws when the reader answers a block with
 * a non-zero state.
 */
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions
{
    [Serializable]
    internal class ReaderFirmwareTransmissionException : Exception
    {
        public ReaderFirmwareTransmissionException()
        {
        }

        public ReaderFirmwareTransmissionException(string message) : base(message)
        {
        }

        public ReaderFirmwareTransmissionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ReaderFirmwareTransmissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
