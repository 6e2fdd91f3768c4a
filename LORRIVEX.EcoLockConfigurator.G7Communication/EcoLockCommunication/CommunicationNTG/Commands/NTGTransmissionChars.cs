/*
 * Byte values that frame NTG transmissions: start, end, tag and a not-set marker.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    public enum NtgTransmissionChars : byte
    {
        StartTX = 0x02,
        EndTX = 0x03,
        Tag = 0x1B,
        NotSet = 0x1C
    }
}
