// Stands in for Windows Management (WMI) on non-Windows builds: raises EventArrived when a COM<n>
// link appears in the working directory (EventType 2) or disappears (EventType 3).
using System.Text.RegularExpressions;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public class ManagementEventWatcher : IDisposable
    {
        // Like a WMI subscription, a started watcher keeps running after Dispose; the list keeps
        // it from being collected.
        private static readonly List<FileSystemWatcher> Started = new();

        private readonly bool _arrival;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            _arrival = Regex.IsMatch(query.QueryString, @"EventType\s*=\s*2");
        }

        internal static bool IsPortName(string name) => Regex.IsMatch(name, @"^COM\d+$");

        public void Start()
        {
            var watcher = new FileSystemWatcher(Directory.GetCurrentDirectory(), "COM*");
            FileSystemEventHandler handler = (o, e) =>
            {
                if (IsPortName(e.Name!))
                    EventArrived?.Invoke(this, new EventArrivedEventArgs());
            };
            if (_arrival)
                watcher.Created += handler;
            else
                watcher.Deleted += handler;
            watcher.EnableRaisingEvents = true;
            lock (Started)
                Started.Add(watcher);
        }

        public void Dispose()
        {
        }
    }
}
