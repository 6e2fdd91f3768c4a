namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common
{
    /// <summary>
    /// Marks a message that the lock sends back.
    /// </summary>
    public interface IResponse
    {
    }
}
