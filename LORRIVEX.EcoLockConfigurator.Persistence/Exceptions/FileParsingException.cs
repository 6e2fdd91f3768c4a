/*
 * Exception for a failed file parse, marked Serializable and given the protected SerializationInfo
 * constructor so its state can be rebuilt during deserialization.
 */
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;

[Serializable]
public class FileParsingException : Exception
{
    public FileParsingException()
    {
    }

    public FileParsingException(string message)
        : base(message)
    {
    }

    public FileParsingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected FileParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
