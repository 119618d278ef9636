/*
 * Exception raised by the HID device layer, optionally carrying the last Win32 error as hex.
 */
using System;

namespace FENLAFEN.WindowsHID
{
    /// <summary>
    /// Exception class for the HIDDevice classes.
    /// </summary>
    internal class HIDDeviceException : ApplicationException
    {
        internal HIDDeviceException(string strMessage) : base(strMessage) { }

        /// <summary>
        /// Call it right after the failing import so the code is still current; error 5 yields
        /// "WinEr:00000005".
        /// </summary>
        internal static HIDDeviceException GenerateWithWinError(string strMessage)
        {
            return new HIDDeviceException(string.Format("Msg:{0} WinEr:{1:X8}", strMessage, System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
        }
    }
}
