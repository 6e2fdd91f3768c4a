namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication
{
    /// <summary>
    /// Chooses between the JSON command protocol and the binary NTG protocol.
    /// </summary>
    public enum CommunicationProtocol
    {
        Normal,
        NTG,
        // Names the callers use for the same two protocols.
        USB = Normal, G7 = Normal, G7SerialOverPECAccessory = Normal, EcoLock = Normal, DDECO = Normal,
        BTLDR = NTG
    }
}
