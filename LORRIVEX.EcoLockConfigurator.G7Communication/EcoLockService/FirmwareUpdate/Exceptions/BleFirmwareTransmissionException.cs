/*
 * Internal exception raised by the BLE update paths when the module refuses the start command or a
 * data block.
 */
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions
{
    /// <summary>
    /// The serialization constructor below passes straight to the base.
    /// </summary>
    [Serializable]
    internal class BleFirmwareTransmissionException : Exception
    {
        public BleFirmwareTransmissionException()
        {
        }

        public BleFirmwareTransmissionException(string message) : base(message)
        {
        }

        public BleFirmwareTransmissionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BleFirmwareTransmissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
