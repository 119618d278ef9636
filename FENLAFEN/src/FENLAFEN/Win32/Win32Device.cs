/*
 * Declares the kernel32, setupapi and user32 P/Invoke entry points, constants and
 * sequential-layout structs used to enumerate device interfaces, read their paths and properties,
 * open them and register for device notifications. The usual order is SetupDiGetClassDevs for a
 * set, SetupDiEnumDeviceInterfaces with a rising index, Win32DeviceHelper.GetDevicePath for the
 * path, CreateFile on that path, and finally SetupDiDestroyDeviceInfoList for the set and
 * CloseHandle for each opened handle.
 */
using System;
using System.Runtime.InteropServices;

namespace FENLAFEN.Win32
{
    ///<summary>
    ///Class containing the kernel32, setupapi.dll and user32 declarations used to find and open devices.
    ///</summary>
    internal class Win32Device
    {
        #region "Constants"
        /// <summary>
        /// Access rights for CreateFile's dwDesiredAccess; combine them with | to ask for read and
        /// write together.
        /// </summary>
        internal const uint GenericRead = 0x80000000;
        internal const uint GenericWrite = 0x40000000;
        /// <summary>
        /// Creation disposition: CreateFile fails when the path does not already exist.
        /// </summary>
        internal const uint OpenExisting = 3;
        /// <summary>
        /// Goes in dwFlagsAndAttributes, not in the access mask, although it has the same numeric
        /// value as GenericWrite; it makes every read or write on the handle need an OVERLAPPED
        /// structure.
        /// </summary>
        internal const uint FileFlagOverlapped = 0x40000000;
        /// <summary>
        /// Flags for SetupDiGetClassDevs: DigcfPresent keeps only devices present now, and
        /// DigcfDeviceInterface makes the GUID an interface class.
        /// </summary>
        internal const uint DigcfPresent = 0x02;
        internal const uint DigcfDeviceInterface = 0x10;
        /// <summary>
        /// CreateFile and SetupDiGetClassDevs return this on failure, so compare their results with
        /// this value, not with IntPtr.Zero.
        /// </summary>
        internal static readonly IntPtr InvalidHandleValue = new IntPtr(-1);
        #endregion

        #region "Structures"
        ///<summary>
        ///SP_DEVINFO_DATA: one device of a device information set.
        ///</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DevInfoData
        {
            /// <summary>
            /// Size must be set to Marshal.SizeOf of this struct before each call or the call
            /// fails; because of the IntPtr, that size differs between 32-bit and 64-bit processes.
            /// </summary>
            internal uint Size;
            internal Guid ClassGuid;
            internal uint DevInst;
            internal IntPtr Reserved;
        }

        ///<summary>
        ///SP_DEVICE_INTERFACE_DATA: one device interface of a device information set.
        ///</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceData
        {
            /// <summary>
            /// As with DevInfoData, Size must hold the marshalled size of this struct before the
            /// first enumeration call.
            /// </summary>
            internal int Size;
            internal Guid InterfaceClassGuid;
            internal int Flags;
            internal IntPtr Reserved;
        }

        ///<summary>
        ///DEVPROPKEY: names a device property.
        ///</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DevPropKey
        {
            internal Guid fmtid;
            internal uint pid;
        }

        ///<summary>
        ///DBT_DEVTYP values of a device notification filter.
        ///</summary>
        internal enum DeviceType
        {
            DeviceInterface = 5,
        }

        ///<summary>
        ///DEV_BROADCAST_DEVICEINTERFACE: the filter of RegisterDeviceNotification. A class, so it is passed by reference.
        ///</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class DeviceBroadcastInterface
        {
            /// <summary>
            /// Size must hold the marshalled size of the class; Name stands in for the first
            /// character of the variable-length name that follows.
            /// </summary>
            internal int Size;
            internal DeviceType DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal char Name;
        }
        #endregion

        #region "kernel32.dll"
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);
        #endregion

        #region "setupapi.dll"
        /// <summary>
        /// The set handle this returns must be freed with SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

        /// <summary>
        /// DeviceInfoData is passed as 0 to enumerate the whole set; MemberIndex counts up from 0
        /// until the call returns false.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, [MarshalAs(UnmanagedType.SysInt)] int DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref DeviceInterfaceData DeviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref DevInfoData DeviceInfoData);

        /// <summary>
        /// Called twice: first with a null buffer to learn RequiredSize, then with a buffer of that
        /// size, as GetDevicePath does.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref DeviceInterfaceData DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize, out int RequiredSize, IntPtr DeviceInfoData);

        /// <summary>
        /// PropertyType receives the property's type; when the buffer is too small, the call
        /// returns false and sets RequiredSize.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDevicePropertyW(IntPtr DeviceInfoSet, ref DevInfoData DeviceInfoData, ref DevPropKey PropertyKey, ref uint PropertyType, byte[] PropertyBuffer, uint PropertyBufferSize, ref uint RequiredSize, uint Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        #endregion

        #region "user32.dll"
        /// <summary>
        /// The returned handle must be released with UnregisterDeviceNotification.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, DeviceBroadcastInterface NotificationFilter, uint Flags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(IntPtr Handle);
        #endregion
    }
}
