// Stand-in for the System.Management assembly (WMI), which Mono does not implement (GetInstances throws
// NotImplementedException). It is not part of the product: put first on MONO_PATH, it answers the two WMI classes
// the code reads, Win32_ComputerSystem and Win32_NetworkAdapterConfiguration, from Linux (/proc, /sys and the
// network interfaces). Only the members the code calls are here; any other class has no instances.
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementBaseObject : Component
    {
        internal Hashtable properties = new Hashtable();

        /// <summary>
        /// The value of a property, or null when the instance has none.
        /// </summary>
        public object this[string propertyName]
        {
            // A name the instance lacks gives null here, even one its class does not define. WMI
            // throws ManagementException (not found) for a name the class does not define.
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            ArrayList instances = new ArrayList();

            // The class name must match one of these strings exactly, case included. WMI class
            // names are not case-sensitive, and WMI also accepts a path with a namespace in front
            // of the class. Here any other spelling or form gets no instances.
            if (className == "Win32_ComputerSystem")
            {
                ManagementObject o = new ManagementObject();
                o.properties["Manufacturer"] = ReadLine("/sys/class/dmi/id/sys_vendor");
                o.properties["Model"] = ReadLine("/sys/class/dmi/id/product_name");
                o.properties["TotalPhysicalMemory"] = TotalMemory();
                instances.Add(o);
            }
            else if (className == "Win32_NetworkAdapterConfiguration")
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Windows writes the MAC as "00:1A:2B:3C:4D:5E". Interfaces without one (loopback, tunnels) are
                    // not network adapters there.
                    StringBuilder mac = new StringBuilder();
                    foreach (byte b in adapter.GetPhysicalAddress().GetAddressBytes())
                    {
                        mac.Append(mac.Length > 0 ? ":" : "").Append(b.ToString("X2"));
                    }
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || mac.Length == 0)
                    {
                        continue;
                    }

                    IPInterfaceProperties ip = adapter.GetIPProperties();
                    ArrayList addresses = new ArrayList();
                    foreach (UnicastIPAddressInformation address in ip.UnicastAddresses)
                    {
                        addresses.Add(address.Address.ToString());
                    }
                    // A disabled adapter has no addresses.
                    bool enabled = adapter.OperationalStatus == OperationalStatus.Up && addresses.Count > 0;

                    ManagementObject o = new ManagementObject();
                    o.properties["IPEnabled"] = enabled;
                    o.properties["MACAddress"] = mac.ToString();
                    o.properties["DNSHostName"] = enabled ? Dns.GetHostName() : null;
                    o.properties["DNSDomain"] = enabled && ip.DnsSuffix != "" ? ip.DnsSuffix : null;
                    o.properties["IPAddress"] = enabled ? (string[])addresses.ToArray(typeof(string)) : null;
                    instances.Add(o);
                }
            }

            return new ManagementObjectCollection(instances);
        }

        private static string ReadLine(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        /// <summary>
        /// Bytes, from the MemTotal line of /proc/meminfo (in kB).
        /// </summary>
        private static ulong TotalMemory()
        {
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                if (line.StartsWith("MemTotal:"))
                {
                    return ulong.Parse(line.Substring(9).Replace("kB", "").Trim()) * 1024;
                }
            }
            return 0;
        }
    }

    public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
    {
        private readonly ArrayList instances;

        internal ManagementObjectCollection(ArrayList instances)
        {
            this.instances = instances;
        }

        public int Count
        {
            get { return instances.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public void CopyTo(Array array, int index)
        {
            instances.CopyTo(array, index);
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly ArrayList instances;
            private int index = -1;

            internal ManagementObjectEnumerator(ArrayList instances)
            {
                this.instances = instances;
            }

            public ManagementBaseObject Current
            {
                get { return (ManagementBaseObject)instances[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < instances.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
