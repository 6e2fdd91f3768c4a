/*
 * Serializable exception with no data of its own; its constructors pass any message, inner
 * exception or serialization state straight to Exception.
 */
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

[Serializable]
public class LockDidNotReconnectException : Exception
{
    public LockDidNotReconnectException()
    {
    }

    public LockDidNotReconnectException(string message) : base(message)
    {
    }

    public LockDidNotReconnectException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected LockDidNotReconnectException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
