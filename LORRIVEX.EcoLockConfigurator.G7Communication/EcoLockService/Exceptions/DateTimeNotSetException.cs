/*
 * Internal exception for a failed date-and-time set on the lock. It keeps the request and the
 * response in private fields, and nothing in this class exposes them.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.TimeCommands;
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions
{
    internal class DateTimeNotSetException : Exception
    {
        private readonly SetDateTimeRequest? request;
        private readonly SetDateTimeResponse? result;

        public DateTimeNotSetException()
        {
        }

        public DateTimeNotSetException(string message) : base(message)
        {
        }

        /// <summary>
        /// No message is passed to the base here, so Message is the default text.
        /// </summary>
        public DateTimeNotSetException(SetDateTimeRequest? request, SetDateTimeResponse? result)
        {
            this.request = request;
            this.result = result;
        }

        public DateTimeNotSetException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor restores only the base state, so request and result come
        /// back null.
        /// </summary>
        protected DateTimeNotSetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
