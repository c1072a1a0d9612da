using RfidElectronicBoxSystem;
using Xunit;

// The tests share the calling program's .config file (testhost.dll.config): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RfidBaseLibrary.Tests
{
    /// <summary>
    /// Settings as a calling program's settings screen writes them, through the library's own SetConfig.
    /// </summary>
    internal static class TestSettings
    {
        /// <summary>
        /// Points HostIp at the SQL Server stand-in on this machine; call before anything touches DbObject.
        /// </summary>
        public static void PointAtThisMachine()
        {
            SystemConfiguration config = new SystemConfiguration();
            config.SetConfig(Copy(config, "127.0.0.1"));
        }

        /// <summary>
        /// The configuration as read, with the database address given.
        /// </summary>
        public static StructConfigType Copy(SystemConfiguration config, string hostIp)
        {
            StructConfigType s = new StructConfigType();
            s.Database = config.DataBase;
            s.Database.IP = hostIp;
            s.ColorAccord = config.ColorAccord;
            s.ColorNotExchg = config.ColorNotExchg;
            s.ColorNotScan = config.ColorNotScan;
            s.PortDoor = config.PortDoor;
            s.BoxNum = config.BoxNum;
            s.ScanInterval = config.ScanInterval;
            s.RfidDevice = config.RfidDevice;
            s.ReaderAddr = config.ReaderAddr;
            s.ScreenAddr = config.ScreenAddr;
            s.LeftRight = config.LeftRight;
            s.DefaultFolder = config.DefaultFolder;
            s.LicenseCode = config.LicenseCode;
            return s;
        }
    }
}
