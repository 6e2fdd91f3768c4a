/*
 * Exception subclass that adds no members of its own. Its four constructors pass the message,
 * inner exception and serialization data unchanged to Exception, so it differs from a plain
 * Exception only by its type, which callers can catch on its own.
 */
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.OneDriveConnector.Exceptions
{
    [Serializable]
    public class LockTypeDoesNotExistException : Exception
    {
        public LockTypeDoesNotExistException()
        {
        }

        public LockTypeDoesNotExistException(string message)
            : base(message)
        {
        }

        public LockTypeDoesNotExistException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected LockTypeDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
