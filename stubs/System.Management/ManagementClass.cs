// Stand-in for the Windows-only System.Management (WMI) assembly, so that
// UniqueCode.GetUniqueCode() runs off Windows. Only the members UniqueCode.cs calls are here.
// Win32_NetworkAdapterConfiguration is answered from this machine's real network adapters
// (System.Net.NetworkInformation); any other WMI class is not supported.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            // Only this exact class name is answered here and any other path throws
            // NotSupportedException, whereas WMI serves whatever class the path names.
            if (className != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException("WMI class not supported off Windows: " + className);
            var objects = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                var properties = new Dictionary<string, object>();
                // Each instance carries only MacAddress and IPEnabled, unlike WMI's full property
                // set. IPEnabled here means "up with a unicast address", not WMI's own TCP/IP
                // binding state.
                properties["MacAddress"] = mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2")));
                properties["IPEnabled"] = nic.OperationalStatus == OperationalStatus.Up
                    && nic.GetIPProperties().UnicastAddresses.Count > 0;
                objects.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(properties); }
        }

        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> properties;

        internal PropertyDataCollection(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                // A missing property throws ArgumentException here, where WMI throws
                // ManagementException.
                if (!properties.ContainsKey(propertyName))
                    throw new ArgumentException("Not found: " + propertyName);
                return new PropertyData(properties[propertyName]);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
