/*
 * Exception for a failed firmware transfer that can keep the NTG command sent and the command
 * received in reply. Both are held in private fields that nothing in this class exposes.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions
{
    [Serializable]
    public class FirmwareTransmissionException : Exception
    {
        private readonly NTGCommand? command;
        private readonly NTGCommand? commandResponse;

        public FirmwareTransmissionException() : base() { }

        public FirmwareTransmissionException(string message) : base(message) { }

        public FirmwareTransmissionException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// The chained call sets Message first, then both commands are stored.
        /// </summary>
        public FirmwareTransmissionException(string message, NTGCommand command, NTGCommand commandResponse) : this(message)
        {
            this.command = command;
            this.commandResponse = commandResponse;
        }

        /// <summary>
        /// This overload records only the sent command; commandResponse stays null and the inner
        /// exception holds the cause.
        /// </summary>
        public FirmwareTransmissionException(string message, NTGCommand command, Exception innerException) : this(message, innerException)
        {
            this.command = command;
        }

        /// <summary>
        /// Deserialising restores only the base state, so both command fields come back null.
        /// </summary>
        protected FirmwareTransmissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
