/*
 * Serializable exception carrying a list of property pairs for values found incorrect. Only the
 * list constructor sets IncorrectValues, and it keeps the default message; every other constructor
 * leaves the list null.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

[Serializable]
public class IncorrectValueException : Exception
{
    public IncorrectValueException()
    {
    }

    public IncorrectValueException(List<Tuple<Property, Property>> incorrectValues)
    {
        IncorrectValues = incorrectValues;
    }

    public IncorrectValueException(string message) : base(message)
    {
    }

    public IncorrectValueException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected IncorrectValueException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public List<Tuple<Property, Property>> IncorrectValues { get; }
}
