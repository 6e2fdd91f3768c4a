namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID
{
    /// <summary>
    /// Marks a request to the HID secure element; the command name is the type name and TID pairs
    /// it with its result.
    /// </summary>
    public interface IHidRequest
    {
        int TID { get; set; }
    }
}
