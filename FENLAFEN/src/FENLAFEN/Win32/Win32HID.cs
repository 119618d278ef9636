/*
 * Declares the hid.dll entry points and interop structures the device layer calls, and adds
 * wrappers that register and unregister a window for device-interface notifications through the
 * Win32Device base. HidD_ calls take an open device handle, while HidP_ calls take the
 * preparsed-data pointer from HidD_GetPreparsedData, which must be released with
 * HidD_FreePreparsedData once the caps or report layout have been read. Every import sets
 * SetLastError, so Marshal.GetLastWin32Error gives the failure code right after a call returns
 * false.
 */
using System;
using System.Runtime.InteropServices;
using sp = System.Runtime.InteropServices;
using System.Text;
using System.Security.Permissions;

namespace FENLAFEN.Win32
{
    ///<summary>
    ///Class containing hid.dll helper functions.
    ///</summary>
    internal class Win32HID : Win32Device
    {
        /// <summary>
        /// HidP_ functions return a status int rather than a boolean; a result equal to this
        /// constant means success.
        /// </summary>
        internal const int HIDP_STATUS_SUCCESS = 0x11 << 16;
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(out Guid gHid);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr pData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr lpData, out HidCaps oCaps);

        /// <summary>
        /// SizeParamIndex 4 tells the marshaller that reportLength gives the element count of the
        /// report array.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_InitializeReportForID(HIDP_REPORT_TYPE reportType, byte reportID, IntPtr preparsedData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)]byte[] report, int reportLength);

        /// <summary>
        /// dataLength is passed by reference because the function reads the entry count from it and
        /// may write a count back; SizeParamIndex 5 ties the report array to reportLength.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_SetData(HIDP_REPORT_TYPE reportType, [In, Out] HIDP_DATA[] dataList, ref int dataLength, IntPtr preparsedData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)]byte[] report, int reportLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetFeature(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetOutputReport(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetFeature(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        /// <summary>
        /// For these string queries the length argument is the buffer size in bytes and the text
        /// comes back as UTF-16, so a StringBuilder of n characters can hold up to 2n bytes.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetProductString(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetManufacturerString(IntPtr hFile, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPhysicalDescriptor(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetSerialNumberString(IntPtr hFile, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetIndexedString(IntPtr hFile, int StringIndex, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        /// <summary>
        /// The caller sets Attributes.Size to the struct size before the call; the function fills
        /// in the IDs and version.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetAttributes(IntPtr DeviceObject, ref HIDD_ATTRIBUTES Attributes);

        /// <summary>
        /// Registers for USB-event notifications using the supplied window handle.
        /// </summary>
        /// <param name="hWnd">Form handle</param>
        /// <param name="gClass">Guid</param>
        /// <returns>IntPtr</returns>
        internal static IntPtr RegisterForUsbEvents(IntPtr hWnd, Guid gClass)
        {
            DeviceBroadcastInterface oInterface = new DeviceBroadcastInterface();
            

            // The API checks this size field against the structure, so it must hold the marshalled
            // size before the call.
            oInterface.Size = Marshal.SizeOf(oInterface);
            oInterface.ClassGuid = gClass;
            oInterface.DeviceType = DeviceType.DeviceInterface;
            oInterface.Reserved = 0;

            // The trailing flag 0 makes hWnd a window handle, so notifications arrive as window
            // messages; the returned handle is what UnregisterForUsbEvents expects, and zero
            // signals failure.
            return Win32Device.RegisterDeviceNotification(hWnd, oInterface, 0);
        }

        /// <summary>
        /// Unregisters a USB-event notification registration.
        /// </summary>
        /// <param name="hHandle">Notification handle</param>
        /// <returns>bool</returns>
        internal static bool UnregisterForUsbEvents(IntPtr hHandle)
        {
            // Takes the handle returned by RegisterForUsbEvents; after it succeeds that window
            // receives no more messages for the registration.
            return Win32Device.UnregisterDeviceNotification(hHandle);
        }


        /// <summary>
        /// Returns GUID for HIDClass devices.
        /// </summary>
        internal static Guid HIDGuid
        {
            get
            {
                // Each read calls into hid.dll; FindDevices passes this class GUID to the SetupDi
                // enumeration.
                Guid gResult;
                HidD_GetHidGuid(out gResult);
                return gResult;
            }
        }

        /// <summary>
        /// Size must be filled in before HidD_GetAttributes; the IDs are read into signed Int16, so
        /// values above 0x7FFF appear negative.
        /// </summary>
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public Int16 VendorID;
            public Int16 ProductID;
            public Int16 VersionNumber;
        }


        ///<summary>
        /// Structure to be used in conjuction with the HidP_SetData function to configure
        /// a HID device.
        ///</summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct HIDP_DATA
        {
            [FieldOffset(0)] internal Int16 DataIndex;
            [FieldOffset(2)] internal Int16 Reserved;
            [FieldOffset(4)] internal Int32 RawValue;
            /// <summary>
            /// On shares offset 4 with RawValue, mirroring the native union: buttons use the
            /// one-byte On, values use RawValue, and writing one overwrites the other.
            /// </summary>
            [FieldOffset(4), MarshalAs(UnmanagedType.U1)] internal bool On;
        }

        ///<summary>
        ///Describes all device capabilities including items such as maximum byte length.
        ///</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HidCaps
        {
            internal Int16 Usage;
            internal Int16 UsagePage;
            /// <summary>
            /// These lengths count the leading report ID byte, which callers of PPHIDDevice put
            /// first in every buffer.
            /// </summary>
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;
            /// <summary>
            /// Seventeen reserved 16-bit words keep the following counts at their native offsets;
            /// Pack = 1 with only Int16 fields leaves no padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)] internal Int16[] Reserved;
            internal Int16 NumberLinkCollectionNodes;
            internal Int16 NumberInputButtonCaps;
            internal Int16 NumberInputValueCaps;
            internal Int16 NumberInputDataIndices;
            internal Int16 NumberOutputButtonCaps;
            internal Int16 NumberOutputValueCaps;
            internal Int16 NumberOutputDataIndices;
            internal Int16 NumberFeatureButtonCaps;
            internal Int16 NumberFeatureValueCaps;
            internal Int16 NumberFeatureDataIndices;
        }

        ///<summary>
        ///Denotes the type of HID report to use with a HidP_ function (e.g., HidP_SetData).
        ///</summary>
        internal enum HIDP_REPORT_TYPE
        {
            /// <summary>
            /// Order matters: the members take the values 0, 1 and 2, matching the native
            /// enumeration passed by value to the HidP_ calls.
            /// </summary>
            HidP_Input,
            HidP_Output,
            HidP_Feature,
        }
    }
}
