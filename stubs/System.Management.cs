// Stand-in for WMI (System.Management), which Mono leaves unimplemented; compiled off Windows only.
// Answers a Win32_PNPEntity query from Linux's USB device folder: USB_DEVICES_DIR, else /sys/bus/usb/devices.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();
        public object GetPropertyValue(string propertyName) { return Properties[propertyName]; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;
        public ManagementObjectSearcher(string queryString) { query = queryString; }

        public List<ManagementBaseObject> Get()
        {
            string dir = Environment.GetEnvironmentVariable("USB_DEVICES_DIR") ?? "/sys/bus/usb/devices";
            // Only LIKE '%...%' terms count, each as a case-insensitive substring the ID must
            // contain; unlike WMI, the queried class and every other condition are ignored.
            var likes = Regex.Matches(query, @"LIKE\s+'%([^%']*)%'", RegexOptions.IgnoreCase).Cast<Match>().Select(like => like.Groups[1].Value).ToArray();
            var rows = new List<ManagementBaseObject>();
            foreach (string device in Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0])
            {
                string[] ids = new[] { "idVendor", "idProduct", "serial" }.Select(f => Path.Combine(device, f)).Where(File.Exists).Select(f => File.ReadAllText(f).Trim()).ToArray();
                if (ids.Length < 3)
                    continue;
                string id = @"USB\VID_" + ids[0].ToUpperInvariant() + "&PID_" + ids[1].ToUpperInvariant() + @"\" + ids[2];
                if (likes.All(like => id.IndexOf(like, StringComparison.OrdinalIgnoreCase) >= 0))
                    rows.Add(new ManagementBaseObject { Properties = { { "PNPDeviceID", id } } });
            }
            return rows;
        }

        public void Dispose() { }
    }
}
