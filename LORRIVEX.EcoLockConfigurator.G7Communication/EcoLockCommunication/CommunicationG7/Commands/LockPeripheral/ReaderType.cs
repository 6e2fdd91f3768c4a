/*
 * Card reader kinds, with Mifare as the only member, valued 1.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    public enum ReaderType
    {
        Mifare = 1
    }
}
