// Stand-in for WMI's device list (System.Management), compiled only off Windows, where WMI is missing.
// Each entry of the folder named by SERIAL_BY_ID (by default /dev/serial/by-id, where Linux lists
// USB serial adapters by name) is one device, with the Caption "<entry name> (<entry path>)".
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string query)
        {
        }

        public IEnumerable<ManagementObject> Get()
        {
            string folder = Environment.GetEnvironmentVariable("SERIAL_BY_ID") ?? "/dev/serial/by-id";
            if (!Directory.Exists(folder))
                yield break; //no device
            foreach (string path in Directory.GetFileSystemEntries(folder))
                yield return new ManagementObject { Caption = Path.GetFileName(path) + " (" + path + ")" };
        }
    }

    public class ManagementObject
    {
        internal string Caption;

        public object this[string property]
        {
            get { return property == "Caption" ? Caption : null; }
        }
    }
}
