/*
 * Contract for NTG requests: a command code, payload bytes, and serialization into a frame.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG
{
    public interface INtgRequest
    {
        ushort CommandCode { get; }
        byte[] Data { get; }

        byte[] ToByteArray(bool addTransmissionChar = true);
    }
}
