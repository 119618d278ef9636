using System;
using System.Runtime.InteropServices;

namespace FENLAFEN.Win32
{
    ///<summary>
    ///Helpers over the Win32Device declarations.
    ///</summary>
    internal static class Win32DeviceHelper
    {
        /// <summary>
        /// Returns the device path of a device interface, read from its SP_DEVICE_INTERFACE_DETAIL_DATA.
        /// </summary>
        /// <param name="deviceInfoSet">Device information set</param>
        /// <param name="deviceInterfaceData">Device interface of that set</param>
        /// <returns>The device path, or null when it cannot be read.</returns>
        internal static string GetDevicePath(IntPtr deviceInfoSet, ref Win32Device.DeviceInterfaceData deviceInterfaceData)
        {
            int requiredSize;
            Win32Device.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);
            IntPtr detailData = Marshal.AllocHGlobal(requiredSize);
            try
            {
                // cbSize is the size of the fixed part: a DWORD and one WCHAR, padded to 8 bytes on 64-bit.
                Marshal.WriteInt32(detailData, IntPtr.Size == 8 ? 8 : 6);
                if (!Win32Device.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, detailData, requiredSize, out requiredSize, IntPtr.Zero))
                {
                    return null;
                }
                return Marshal.PtrToStringUni(detailData + 4);
            }
            finally
            {
                Marshal.FreeHGlobal(detailData);
            }
        }
    }
}
