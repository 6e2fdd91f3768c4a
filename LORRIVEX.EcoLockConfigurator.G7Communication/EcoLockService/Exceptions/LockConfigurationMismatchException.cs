/*
 * Represents a mismatch between two lock configurations and can carry both of them so a handler
 * can inspect the differing values. The other constructors follow the usual Exception pattern.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions
{
    /// <summary>
    /// The lock's configuration differs from the expected one. Only the two-argument constructor
    /// fills ConfigA and ConfigB; the others leave them null.
    /// </summary>
    [Serializable]
    public class LockConfigurationMismatchException : Exception
    {
        public LockConfiguration ConfigA { get; }

        public LockConfiguration ConfigB { get; }


        public LockConfigurationMismatchException()
        {
        }
        
        public LockConfigurationMismatchException(string message) : base(message)
        {
        }
        
        /// <summary>
        /// No message is passed to the base class, so Message is the default Exception text.
        /// </summary>
        public LockConfigurationMismatchException(LockConfiguration configA, LockConfiguration configB)
        {
            this.ConfigA = configA;
            this.ConfigB = configB;
        }

        public LockConfigurationMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores only the base Exception state from the SerializationInfo; ConfigA and ConfigB
        /// are not read here.
        /// </summary>
        protected LockConfigurationMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
