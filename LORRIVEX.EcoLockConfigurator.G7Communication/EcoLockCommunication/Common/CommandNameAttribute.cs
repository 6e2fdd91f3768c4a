namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common
{
    /// <summary>
    /// The command name that a request or response carries on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandNameAttribute : Attribute
    {
        public string Name { get; }

        public CommandNameAttribute(string name)
        {
            Name = name;
        }
    }
}
