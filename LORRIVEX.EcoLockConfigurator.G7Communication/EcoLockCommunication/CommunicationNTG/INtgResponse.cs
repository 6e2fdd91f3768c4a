/*
 * Contract for NTG replies: a settable payload byte array.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG
{
    public interface INtgResponse
    {
        byte[] Data { get; set; }
    }
}
