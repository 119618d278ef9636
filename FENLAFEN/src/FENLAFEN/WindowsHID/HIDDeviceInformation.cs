/*
 * Describes one device found by FindDevices, which sets DevicePath, ProductId and FriendlyName;
 * FriendlyName can stay null.
 */
using sp = System.Runtime.InteropServices;
namespace FENLAFEN.WindowsHID
{
    internal class HIDDeviceInformation
    {
        internal string DevicePath { get; set; }
        internal string FriendlyName { get; set; }
        internal string HardwareId { get; set; }
        internal string InstanceId { get; set; }
        internal string ParentInstanceId { get; set; }
        internal ushort ProductId { get; set; }
    }
}
