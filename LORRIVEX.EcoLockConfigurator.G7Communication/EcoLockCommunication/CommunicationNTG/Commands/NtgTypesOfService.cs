/*
 * Byte marking an NTG message as a request, a response or an error reply.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    public enum NtgTypesOfService : byte
    {
        Request = 0x00,
        Response = 0x80,
        ErrorOnRequest = 0x40
    }
}
