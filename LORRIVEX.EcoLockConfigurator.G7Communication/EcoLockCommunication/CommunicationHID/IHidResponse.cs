namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID
{
    /// <summary>
    /// Marks a result from the HID secure element; TID echoes the request's.
    /// </summary>
    public interface IHidResponse
    {
        int TID { get; }
    }
}
