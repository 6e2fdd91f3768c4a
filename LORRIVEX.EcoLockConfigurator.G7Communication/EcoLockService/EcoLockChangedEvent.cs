/*
 * Event arguments carrying either a lock, optionally with device info, or an exception; each
 * public constructor passes its arguments to one private constructor, which leaves the unused
 * properties null.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

public class EcoLockChangedEvent : EventArgs
{
    private EcoLockChangedEvent(EcoLock? ecoLock,
        Exception? ex,
        NTGDeviceInfo? deviceInfo)
    {
        EcoLock = ecoLock;
        Exception = ex;
        DeviceInfo = deviceInfo;
    }

    public EcoLockChangedEvent(Exception ex) : this(null, ex, null)
    {
    }

    public EcoLockChangedEvent(EcoLock? ecoLock, NTGDeviceInfo? deviceInfo) : this(ecoLock, null, deviceInfo)
    {
    }

    public EcoLockChangedEvent(EcoLock ecoLock) : this(ecoLock, null, null)
    {
    }

    /// <summary>
    /// All three properties stay null here.
    /// </summary>
    public EcoLockChangedEvent() : this(null, null, null)
    {
    }

    /// <summary>
    /// Unlike the other two properties, this one can be set after construction.
    /// </summary>
    public NTGDeviceInfo? DeviceInfo { get; set; }

    public Exception? Exception { get; }

    public EcoLock? EcoLock { get; }
}
