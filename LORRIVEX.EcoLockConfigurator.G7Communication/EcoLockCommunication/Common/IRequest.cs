namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common
{
    /// <summary>
    /// Marks a message that the program sends to the lock.
    /// </summary>
    public interface IRequest
    {
    }
}
