/*
 * The three checksum algorithms the NTG code can select, numbered 0 to 2 by declaration order.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    /// <summary>
    /// see eclo_105__API_reference_EcoLock.pdf p9
    /// </summary>
    public enum CRCAlgorithms
    {
        CRC16,
        CCITT,
        ISOIEC13239
    }
}
