/*
 * Data holder for a port name and a maximum baud rate, settable only within this assembly.
 * ToString joins both for display.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication
{
    public class LorrivexSerialPortInfo
    {
        public string PortName { get; internal set; }

        public int MaxBaudRate { get; internal set; }
        public override string ToString()
        {
            return PortName + " - maxBoudRate:" + MaxBaudRate.ToString();
        }
    }
}
