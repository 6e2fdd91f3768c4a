// Stands in for Windows Management (WMI) on non-Windows builds: one device found by
// ManagementObjectSearcher, with its properties by name.
namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object GetPropertyValue(string propertyName) => _properties[propertyName];
    }
}
