namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication
{
    /// <summary>
    /// Describes a serial port by name and its highest supported baud rate, set only from within
    /// this assembly.
    /// </summary>
    public class LorrivexSerialPortInfo
    {
        public string PortName { get; internal set; }

        public int MaxBoudRate { get; internal set; }
        public override string ToString()
        {
            return PortName + " - maxBoudRate:" + MaxBoudRate.ToString();
        }
    }
}
