/*
 * Internal exception for a lock found using a communication protocol other than the expected one.
 * The two-protocol constructor records the current and the awaited protocol in private fields and
 * keeps the default message; every other constructor leaves both fields at the enum's default
 * value.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

[Serializable]
internal class LockInWrongCommunicationModeException : Exception
{
    private readonly CommunicationProtocol _communicationProtocolToBeAwaited;
    private readonly CommunicationProtocol _currentCommunicationProtocol;

    public LockInWrongCommunicationModeException()
    {
    }

    public LockInWrongCommunicationModeException(string message) : base(message)
    {
    }

    /// <summary>
    /// The current protocol comes first and the awaited one second; both share one type, so swapped
    /// arguments still compile.
    /// </summary>
    public LockInWrongCommunicationModeException(CommunicationProtocol currentCommunicationProtocol,
        CommunicationProtocol communicationProtocolToBeAwaited)
    {
        _currentCommunicationProtocol = currentCommunicationProtocol;
        _communicationProtocolToBeAwaited = communicationProtocolToBeAwaited;
    }

    public LockInWrongCommunicationModeException(string message, Exception innerException) : base(message,
        innerException)
    {
    }

    protected LockInWrongCommunicationModeException(SerializationInfo info, StreamingContext context) : base(info,
        context)
    {
    }
}
