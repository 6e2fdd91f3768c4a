/*
 * Thrown by PersistenceManager when a folder or configuration name is already taken inside the
 * destination folder.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;

public class NameAlreadyExistsException : Exception
{
    public NameAlreadyExistsException()
    {
    }

    public NameAlreadyExistsException(string message)
        : base(message)
    {
    }

    public NameAlreadyExistsException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
