/*
 * Exception that lists the configuration writes the lock did not accept, each paired with the
 * request that caused it.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;
using System;
using System.Collections.Generic;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions
{
    public class ParametersNotAppliedToConfigurationException : Exception
    {
        /// <summary>
        /// Each tuple holds the response in Item1 and the request in Item2.
        /// </summary>
        public List<Tuple<WriteConfigurationResponse, WriteConfigurationRequest>> NotAcceptedParameters { get; }

        /// <summary>
        /// The list is stored as given, so changes the caller makes to it later show through this
        /// property.
        /// </summary>
        public ParametersNotAppliedToConfigurationException(List<Tuple<WriteConfigurationResponse, WriteConfigurationRequest>> notAcceptedParameters)
        {
            NotAcceptedParameters = notAcceptedParameters;
        }

        public ParametersNotAppliedToConfigurationException() { }
        public ParametersNotAppliedToConfigurationException(string message) : base(message) { }
        public ParametersNotAppliedToConfigurationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
