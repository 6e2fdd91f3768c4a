/*
 * Tracks which matching serial devices are present and raises Connected and Disconnected events
 * for them. A WMI query lists matching Plug and Play devices and takes a COM name from each
 * caption. CheckForPortChanges compares that list with the current dictionary, drops ports that
 * vanished and creates clients for new ones. Device change watchers and the manual check both run
 * this comparison. A one-slot semaphore keeps it and manual removal from touching the dictionaries
 * at the same time. Event subscribers are called while that semaphore is held.
 */
using Microsoft.Extensions.Logging;
using System.Management;
using System.Text.RegularExpressions;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication
{
    public class SerialPortManager
    {
        private const int DEFAULT_BAUDRATE = 115200;

        /// <summary>
        /// Starts with an empty handler, so Invoke has a delegate to call even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<SerialPortChangedEventArgs> SerialPortChanged = (e, o) => { };

        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Returns a new list each time, so callers can iterate it while ports change.
        /// </summary>
        public List<SerialPortClient> AvailableClients => _availablePorts.Values.ToList();

        SemaphoreSlim _portListAccessSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Ports currently present, keyed by COM name.
        /// </summary>
        private readonly Dictionary<string, SerialPortClient> _availablePorts = new Dictionary<string, SerialPortClient>();
        /// <summary>
        /// Clients that have been created, keyed by COM name. Entries are not removed when a port
        /// disappears.
        /// </summary>
        private readonly Dictionary<string, SerialPortClient> _createdPorts = new Dictionary<string, SerialPortClient>();

        public SerialPortManager(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<SerialPortManager>();

            // The constructor only sets up the watchers. The port list is first filled by a device
            // change event or a manual check.
            InitEventWatcher();
        }

        public void CheckManuallyForPortChangesAndTriggerEvents()
        {
            _logger.LogDebug("Manually check for serial port changes");
            CheckForPortChanges();
        }

        /// <summary>
        /// Closes and forgets a present port and raises Disconnected; unknown names are ignored. If
        /// the device is still attached, a later scan adds it back with a Connected event.
        /// </summary>
        public void RemoveSerialPort(string comPort)
        {
            _logger.LogDebug("Manually remove and close COM port " + comPort);
            _portListAccessSemaphore.Wait();
            try
            {
                if (_availablePorts.ContainsKey(comPort))
                {
                    var client = _availablePorts[comPort];
                    client.ClosePort();
                    _availablePorts.Remove(comPort);
                    SerialPortChanged.Invoke(this, new SerialPortChangedEventArgs(SerialPortChangedEventArgs.EventType.Disconnected, client));
                }
            }
            finally
            {
                _portListAccessSemaphore.Release();
            }
        }

        private void CheckForPortChanges()
        {
            _portListAccessSemaphore.Wait();
            try
            {
                var portList = GetAvailablePorts();
                // Starts as a copy of every present port, and each port still reported is struck
                // out, so what remains has disappeared. Example: present COM3 and COM4 with COM4
                // and COM5 found gives COM3 as removed and COM5 as added.
                var removePortList = new Dictionary<string, SerialPortClient>(_availablePorts);
                var addPortList = new HashSet<string>();

                foreach (var port in portList)
                {
                    if (!_availablePorts.ContainsKey(port))
                    {
                        addPortList.Add(port);
                    }
                    else
                    {
                        removePortList.Remove(port);
                    }
                }

                foreach (var removedPort in removePortList)
                {
                    // Clients dropped here are not closed, unlike in RemoveSerialPort.
                    _availablePorts.Remove(removedPort.Key);
                    SerialPortChanged.Invoke(this, new SerialPortChangedEventArgs(SerialPortChangedEventArgs.EventType.Disconnected, removedPort.Value));
                }

                foreach (var port in addPortList)
                {
                    if (!_createdPorts.ContainsKey(port))
                    {
                        _createdPorts.Add(port, new SerialPortClient(port, _loggerFactory.CreateLogger<SerialPortClient>()));
                    }

                    // Each connect stores a newly built client in both dictionaries, so
                    // subscribers receive a new instance, not one from an earlier connection.
                    _createdPorts[port] = new SerialPortClient(port, _loggerFactory.CreateLogger<SerialPortClient>());
                    _availablePorts.Add(port, _createdPorts[port]);
                    SerialPortChanged.Invoke(this, new SerialPortChangedEventArgs(SerialPortChangedEventArgs.EventType.Connected, _availablePorts[port]));
                }
            }
            finally
            {
                _portListAccessSemaphore.Release();
            }
        }

        /// <summary>
        /// The greedy prefix makes the match take the last COM occurrence in the caption. The match
        /// is case-insensitive and the digits are optional. For example, "Device (COM7)" gives
        /// COM7.
        /// </summary>
        static readonly Regex Com_Regex = new Regex(".*(COM\\d*)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns the COM name found in the caption of each Plug and Play entity that matches a
        /// fixed description or USB device ID prefix. Devices whose caption has no COM name are
        /// skipped.
        /// </summary>
        private List<String> GetAvailablePorts()
        {
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE Description = 'LORRIVEX ECO.Side Lock 7000 Serial Port' OR DeviceID LIKE \"USB\\\\VID_13E7&PID_6000%\"");

            var ports = new List<String>();

            foreach (var queryObj in searcher.Get())
            {
                var deviceId = queryObj.GetPropertyValue("DeviceID").ToString();
                var match = Com_Regex.Match(queryObj.GetPropertyValue("Caption").ToString());

                if (match.Success)
                {
                    ports.Add(match.Groups[1].ToString());
                }
            }

            return ports;

        }

        /// <summary>
        /// Two WMI watchers, for device change events of type 2 and type 3, both call
        /// CheckForPortChanges. Either kind of change therefore triggers a full rescan.
        /// </summary>
        private void InitEventWatcher()
        {
            using var insertWatcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2")
            );

            insertWatcher.EventArrived += (o, args) =>
            {
                CheckForPortChanges();
            };
            insertWatcher.Start();

            using var removeWatcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3")
            );

            removeWatcher.EventArrived += (o, args) =>
            {
                CheckForPortChanges();

            };
            removeWatcher.Start();
        }
    }
}
