namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Exceptions
{
    /// <summary>
    /// Thrown when the lock answers but reports a state other than 0 (accepted).
    /// </summary>
    public class LockIsInErrorStateException : Exception
    {
        public LockIsInErrorStateException(string message) : base(message)
        {
        }
    }
}
