/*
 * Rebuilds the machine code from the first adapter that is not loopback, is up and has a unicast
 * address, then checks GetUniqueCode against it.
 */
using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace RfidBaseLibrary.Tests
{
    public class UniqueCodeTests
    {
        [Fact]
        public void GetUniqueCode_IsMadeFromTheFirstIpEnabledAdapter()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().First(n =>
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.OperationalStatus == OperationalStatus.Up &&
                n.GetIPProperties().UnicastAddresses.Count > 0);
            // PhysicalAddress.ToString gives the twelve hex digits with no separators, so index 11
            // is the last digit.
            string mac = adapter.GetPhysicalAddress().ToString();
            // digits 11, 2, 6, 10, 1, 5, 9, 0 of the MAC, each moved on by two (8 -> 0, 9 -> 1, F -> H)
            string expected = string.Concat(new[] { 11, 2, 6, 10, 1, 5, 9, 0 }.Select(i =>
                mac[i] == '8' ? '0' : mac[i] == '9' ? '1' : (char)(mac[i] + 2)));

            Assert.Equal(expected, UniqueCode.UniqueCode.GetUniqueCode());
        }
    }
}
