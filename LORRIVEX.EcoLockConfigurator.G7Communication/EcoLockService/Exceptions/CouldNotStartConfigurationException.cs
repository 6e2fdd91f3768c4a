/*
 * Exception raised when the lock refuses to start a configuration session. It can carry the start
 * request and the lock's response so a handler can see what was sent and what came back.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;
using System;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions
{
    public class CouldNotStartConfigurationException: Exception
    {
        public StartConfigurationRequest StartConfigRequest { get; }
        public StartConfigurationResponse StartConfigResponse { get; }

        /// <summary>
        /// No message is passed to the base, so Message is the default text for Exception.
        /// </summary>
        public CouldNotStartConfigurationException(StartConfigurationRequest startConfigRequest, StartConfigurationResponse startConfigResponse)
        {
            StartConfigRequest = startConfigRequest;
            StartConfigResponse = startConfigResponse;
        }

        /// <summary>
        /// These constructors leave both properties null.
        /// </summary>
        public CouldNotStartConfigurationException() { }
        public CouldNotStartConfigurationException(string message) : base(message) { }
        public CouldNotStartConfigurationException(string message, Exception innerException) : base(message, innerException) { }
     }
}
