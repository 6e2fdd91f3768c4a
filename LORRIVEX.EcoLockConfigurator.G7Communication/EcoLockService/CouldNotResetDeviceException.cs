/*
 * Exception for a failed device reset that can carry the request and response of either of two
 * reset exchanges. Each payload constructor fills only its own pair of properties, leaves the
 * other pair null, and keeps the default message.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

public class CouldNotResetDeviceException : Exception
{
    /// <summary>
    /// The exit-bootloader command pair is exposed through NTGResetRequest and NTGResetResponse.
    /// </summary>
    public CouldNotResetDeviceException(NTGCommand exitBootloaderRequest, NTGCommand exitBootloaderResponse)
    {
        NTGResetResponse = exitBootloaderResponse;
        NTGResetRequest = exitBootloaderRequest;
    }

    public CouldNotResetDeviceException(ResetDeviceRequest resetRequest, ResetDeviceResponse resetResponse)
    {
        ResetRequest = resetRequest;
        ResetResponse = resetResponse;
    }

    public CouldNotResetDeviceException(string message) : base(message)
    {
    }

    public CouldNotResetDeviceException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected CouldNotResetDeviceException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public CouldNotResetDeviceException()
    {
    }

    public ResetDeviceRequest ResetRequest { get; }
    public ResetDeviceResponse ResetResponse { get; }
    public NTGCommand NTGResetRequest { get; }
    public NTGCommand NTGResetResponse { get; }
}
