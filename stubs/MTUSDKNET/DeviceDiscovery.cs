/*
 * Stand-in for the reader SDK's device list: the two stand-in readers that are "plugged in".
 */
using System.Collections.Generic;

namespace MTUSDKNET
{
    public static class DeviceDiscovery
    {
        private static readonly List<IDevice> readers = new List<IDevice> { new Reader("B1234567"), new Reader("B7654321") };

        public static List<IDevice> GetDeviceList()
        {
            return new List<IDevice>(readers);
        }
    }
}
