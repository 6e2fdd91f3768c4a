// Stands in for Windows Management (WMI) on non-Windows builds: the event query of a
// ManagementEventWatcher; EventType 2 is a device arrival, 3 a removal.
namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }
}
