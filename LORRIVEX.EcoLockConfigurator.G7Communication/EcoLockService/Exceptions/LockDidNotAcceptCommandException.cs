/*
 * Exception raised when the lock rejects a command. It can hold the request sent and the response
 * received.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using System;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions
{
    public class LockDidNotAcceptCommandException : Exception
    {
        public IRequest EndConfigurationRequest { get; }

        public IResponse EndConfigurationResponse { get; }

        /// <summary>
        /// Any request and response pair can be stored here, despite the property names.
        /// </summary>
        public LockDidNotAcceptCommandException(IRequest request, IResponse response)
        {
            EndConfigurationRequest = request;
            EndConfigurationResponse = response;
        }

        /// <summary>
        /// These constructors leave both properties null.
        /// </summary>
        public LockDidNotAcceptCommandException() { }
        public LockDidNotAcceptCommandException(string message) : base(message) { }
        public LockDidNotAcceptCommandException(string message, Exception innerException ) : base(message, innerException) { }
    }
}
