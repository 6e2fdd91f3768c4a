// Stands in for Windows Management (WMI) on non-Windows builds: lists each COM<n> link in the
// working directory whose target exists as a serial device, the way WMI lists the lock's port.
namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
        }

        public List<ManagementObject> Get()
        {
            var result = new List<ManagementObject>();
            foreach (var link in Directory.GetFiles(Directory.GetCurrentDirectory(), "COM*"))
            {
                string name = Path.GetFileName(link);
                if (ManagementEventWatcher.IsPortName(name) && File.ResolveLinkTarget(link, true)?.Exists == true)
                {
                    result.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        ["Caption"] = $"USB Serial Device ({name})",
                        ["DeviceID"] = $"USB\\VID_13E7&PID_6000\\{name}",
                    }));
                }
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
