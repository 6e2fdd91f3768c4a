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
    public class LockConfigurationMissmatchException : Exception
    {
        public LockConfiguration ConfigA { get; }

        public LockConfiguration ConfigB { get; }


        public LockConfigurationMissmatchException()
        {
        }
        
        public LockConfigurationMissmatchException(string message) : base(message)
        {
        }
        
        public LockConfigurationMissmatchException(LockConfiguration configA, LockConfiguration configB)
        {
            this.ConfigA = configA;
            this.ConfigB = configB;
        }

        public LockConfigurationMissmatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected LockConfigurationMissmatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
