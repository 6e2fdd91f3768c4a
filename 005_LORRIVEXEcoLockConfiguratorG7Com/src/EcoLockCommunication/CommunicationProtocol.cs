namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication
{
    /// <summary>
    /// Chooses between the JSON command protocol and the binary NTG protocol.
    /// </summary>
    public enum CommunicationProtocol
    {
        Normal,
        NTG
    }
}
