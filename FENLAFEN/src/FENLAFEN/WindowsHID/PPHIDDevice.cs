/*
 * Wraps one opened HID device: Open creates an exclusive overlapped handle, reads the report
 * lengths from the device caps, hands the handle to a FileStream that then owns it, and starts a
 * reader loop. The loop copies each input report and pushes it through an ActionQueue, so
 * HandleInputReportDataReceived calls run in order off the reading thread. Writes go through the
 * FileStream or through HidD_SetFeature and HidD_SetOutputReport, zero-padded to the cap length.
 * After construction the connection flag changes only through SetConnected, which calls
 * HandleStateChanged on each real change; Close cancels the pending read and closes the stream.
 * FindDevices enumerates present HID interfaces matching a vendor ID and product IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sp = System.Runtime.InteropServices;
using FENLAFEN.Win32;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TelsaLio;
using MMXNET;

namespace FENLAFEN.WindowsHID
{

    internal abstract class PPHIDDevice : Win32HID, IDisposable
    {

        #region "Members Variables & Properties"
        /// <summary>
        /// Owns the device handle through a SafeFileHandle created with ownsHandle true, so closing
        /// the stream also closes m_hHandle; null before Open and after Close or Dispose.
        /// </summary>
        private FileStream m_fileStream = null;
        /// <summary>
        /// Report lengths from HidCaps, counting the report ID byte; all stay 0 until Open, and a 0
        /// output length makes Hid.Send fall back to feature reports.
        /// </summary>
        private int m_inputReportLength = 0;
        private int m_outputReportLength = 0;
        private int m_featureReportLength = 0;
        /// <summary>
        /// Raw handle kept alongside the stream for the HidD_ calls; Close resets it to IntPtr.Zero
        /// after the stream has closed it.
        /// </summary>
        protected IntPtr m_hHandle;
        private bool m_isConnected;
        /// <summary>
        /// Keeps ReadInput looping before SetConnected(true) has run, since the reader thread
        /// starts first; Close and the end of ReadInput clear it.
        /// </summary>
        private bool m_tryConnect;
        /// <summary>
        /// One buffer reused by every read, so received data is copied before it is handed on.
        /// </summary>
        private byte[] m_arrInputReport = null;
        /// <summary>
        /// Created by the reader and cancelled by Close; null until the reader reaches that point.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource = null;
        /// <summary>
        /// Indicates if the USB device is currently connected.
        /// </summary>
        public bool IsOpen
        {
            // True only while connected and the raw handle is neither zero nor the invalid-handle
            // value; Close makes it false by clearing both.
            get { return m_isConnected && m_hHandle != IntPtr.Zero && m_hHandle != Win32Device.InvalidHandleValue; }
        }

        protected bool IsFeatureReportAvailable { get { return m_featureReportLength > 0; } }
        protected bool IsOutputReportAvailable { get { return m_outputReportLength > 0; } }
        #endregion

        #region "Base Class Methods"

        /// <summary>
        /// Cancels asynchronous reading of HID reports, closes the file handle.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes and releases the FileStream object, which owns the device handle.
        /// </summary>
        /// <param name="bDisposing"></param>
        protected virtual void Dispose(bool bDisposing)
        {
            // Closes the stream, and with it the handle, only on the explicit Dispose path; unlike
            // Close it leaves m_hHandle, the connection flag and the cancellation source as they
            // are.
            if (bDisposing && m_fileStream != null)
            {
                m_fileStream.Close();
                m_fileStream = null;
            }
        }

        /// <summary>
        /// Serializes input handlers: each queued call starts only after the previous one finishes,
        /// on thread-pool threads rather than the reader loop.
        /// </summary>
        ActionQueue<int> inputQueue = new ActionQueue<int>();
        #endregion

        #region "Constructors"

        internal PPHIDDevice()
        {
            m_isConnected = false;
        }
        #endregion

        #region "Public Methods"

        /// <summary>
        /// Cancels asynchronous reading of interrupt reports
        /// and closes the device handle.
        /// </summary>
        /// <returns>True on success, False on failure.</returns>
        internal bool Close()
        {
            // Every exception is swallowed, so Close always returns true and always runs the state
            // reset in the outer finally.
            try
            {
                if (m_fileStream != null)
                {
                    try
                    {
                        if (m_cancellationTokenSource != null)
                        {
                            // Cancelled before Flush and Close so a pending ReadAsync ends instead
                            // of waiting for another report.
                            m_cancellationTokenSource.Cancel();
                        }

                        m_fileStream.Flush();
                        m_fileStream.Close();
                    }
                    catch (IOException )
                    {
                    }
                    catch (OperationCanceledException )
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        m_fileStream = null;
                    }
                }               
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if closing threw: the handle is forgotten, HandleStateChanged(false)
                // fires if the device was connected, and clearing m_tryConnect lets the reader
                // loop stop once its pending read returns.
                m_hHandle = IntPtr.Zero;
                SetConnected(false);
                m_tryConnect = false;
            }
            return true;
        }

        /// <summary>
        /// Obtains exclusive access to the device, sets feature report length, input report
        /// length, and preparsed data.
        /// </summary>
        /// <returns>True on success, false on failure.</returns>
        internal bool Open(string strPath)
        {
            // Share mode 0 opens the device exclusively, so another open of the same path,
            // including the probe in FindDevices, fails while this handle is held; the overlapped
            // flag matches the isAsync FileStream below.
            m_hHandle = Win32Device.CreateFile(strPath,
                                               Win32Device.GenericRead | Win32Device.GenericWrite,
                                               0,
                                               IntPtr.Zero,
                                               Win32Device.OpenExisting,
                                               Win32Device.FileFlagOverlapped,
                                              IntPtr.Zero);

            if (m_hHandle != Win32Device.InvalidHandleValue)
            {
                // Get Preparsed data.
                var PreparsedData = IntPtr.Zero;
                // Preparsed data is needed only to read the caps; the finally below frees it
                // whether or not the setup steps throw.
                if (HidD_GetPreparsedData(m_hHandle, out PreparsedData))
                {
                    try
                    {
                        HidCaps oCaps;
                        HidP_GetCaps(PreparsedData, out oCaps);

                        // Set I/O report lengths.
                        m_inputReportLength = oCaps.InputReportByteLength;
                        m_outputReportLength = oCaps.OutputReportByteLength;
                        m_featureReportLength = oCaps.FeatureReportByteLength;

                        // The stream takes ownership of the handle and uses the input report
                        // length as its buffer size; isAsync true matches the overlapped handle.
                        m_fileStream = new FileStream(new SafeFileHandle(m_hHandle, true), FileAccess.ReadWrite, m_inputReportLength, true);

                        m_arrInputReport = new byte[m_inputReportLength];     // Stores an input report
                        // Set before the thread starts because the loop condition needs a true
                        // flag while m_isConnected is still false.
                        m_tryConnect = true;
                        // A dedicated thread starts the async reader, which continues on
                        // thread-pool threads after its first await; the returned Task is not
                        // kept.
                        new System.Threading.Thread(async () => { await ReadInput(); }).Start();

                        // Raises HandleStateChanged(true) on the calling thread, possibly after
                        // the first input reports are already queued.
                        SetConnected(true);
                    }
                    finally
                    {
                        if (PreparsedData != IntPtr.Zero)
                        {
                            HidD_FreePreparsedData(PreparsedData);
                            PreparsedData = IntPtr.Zero;
                        }
                    }
                }
                else
                {
                    // Built before CloseHandle so the message captures the error from
                    // HidD_GetPreparsedData, not from CloseHandle.
                    var exception = HIDDeviceException.GenerateWithWinError("GetPreparsedData failed");
                    Win32Device.CloseHandle(m_hHandle);
                    m_hHandle = IntPtr.Zero;
                    throw exception;
                }
            }
            else
            {
                // CreateFile failed: Open returns the connection flag, which is false for a new
                // object.
                m_hHandle = IntPtr.Zero;
            }

            return m_isConnected;
        }

        private void SetConnected(bool isConnected)
        {
            // Only real changes notify, so the several SetConnected(false) calls from Close and
            // the reader produce a single HandleStateChanged(false).
            if (m_isConnected != isConnected)
            {
                m_isConnected = isConnected;
                HandleStateChanged(m_isConnected);
            }
        }
        private async Task ReadInput()
        {
            if (m_fileStream == null) { return; }
            try
            {
                // Created here rather than in Open, so a Close that runs before this line finds no
                // source to cancel and the read waits until data or an error arrives.
                m_cancellationTokenSource = new CancellationTokenSource();
                // Runs while either flag is set; after Close clears both, the loop stops once the
                // pending read completes or is cancelled.
                while (m_isConnected || m_tryConnect)
                {
                    // Each completed read on a HID handle delivers one input report, starting with
                    // its report ID byte.
                    var read = await m_fileStream.ReadAsync(m_arrInputReport, 0, m_inputReportLength, m_cancellationTokenSource.Token);
                    if (read > 0)
                    {
                        // Cloned because the next ReadAsync overwrites m_arrInputReport while the
                        // handler may still be waiting in the queue.
                        var data = m_arrInputReport.Clone() as byte[];
                        // The handler returns 0 only because ActionQueue<int> needs a result; the
                        // returned task is not awaited, so handler exceptions stay in the queue's
                        // task chain.
                        inputQueue.Queue(() => { HandleInputReportDataReceived(data); return 0; });
                    }
                }
                // Reached when both flags are false, normally after Close.
                SetConnected(false);
            }
            catch (Exception ex)
            {
                // Cancellation from Close, a closed stream or a removed device all end here; the
                // loop does not restart after any exception.
                Logger.Default.Log(TelsaLio.LoggerFlags.Exception, ex.Message);
                Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, "USB ReadInput exit for exception");
                SetConnected(false);
            }
            m_tryConnect = false;
        }
        /// <summary>
        /// Alternative reader that stops as soon as m_isConnected is false: each read error or
        /// zero-length read marks the device disconnected, and each report gets its own Task.Run,
        /// so handlers can run concurrently and out of order, unlike ReadInput.
        /// </summary>
        private async Task BeginAsyncReadTask()
        {
            if (m_fileStream == null) { return; }
            try
            {                                
                m_cancellationTokenSource = new CancellationTokenSource();
                while (m_isConnected)
                {                    
                    int bytesRead = m_inputReportLength;
                    try
                    {
                        Task<int> readTask = m_fileStream.ReadAsync(m_arrInputReport, 0, m_inputReportLength, m_cancellationTokenSource.Token);
                        await readTask;                        
                        // Result does not block here because the awaited task has already
                        // completed.
                        bytesRead = readTask.Result;
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                        // TaskCanceledException derives from OperationCanceledException and must
                        // be caught first; it leaves the state alone here, but bytesRead 0 still
                        // leads to SetConnected(false) below.
                        bytesRead = 0;
                    }
                    catch (OperationCanceledException)
                    {
                        bytesRead = 0;
                        SetConnected(false);
                    }
                    catch (IOException )
                    {
                        bytesRead = 0;
                        SetConnected(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, ex.Message);
                        bytesRead = 0;
                        SetConnected(false);
                    }

                    if (bytesRead > 0)
                    {
                        byte[] inputBuffer = new byte[bytesRead];
                        Array.Copy(m_arrInputReport, inputBuffer, bytesRead);

                        if (inputBuffer.Length > 0)
                        {
                            Task.Run(() =>
                            {
                                HandleInputReportDataReceived(inputBuffer);
                            });                            
                        }
                    }
                    else
                    {
                        SetConnected(false);                                               
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                SetConnected(false);
            }
            catch (OperationCanceledException)
            {
                SetConnected(false);
            }
            catch (IOException )
            {
                SetConnected(false);
            }
            catch (Exception)
            {
                SetConnected(false);
            }
        }

        /// <summary>
        /// Writes a feature report, padded to the feature report length,
        /// using HidD_SetFeature.
        /// </summary>
        /// <param name="data">Report data including the report ID.</param>
        /// <returns>True on success, False if there is no data.</returns>
        protected bool SetFeatureReport(byte[] data)
        {
            // Empty data returns false without a call; otherwise any failure throws, so a
            // non-empty call either returns true or throws.
            bool bSuccess = false;
            if (data.Length > 0)
            {                
                // Padding makes the buffer exactly the feature length; data longer than that
                // throws here before anything is sent.
                byte[] buffer = BuildFeatureReporData(data);

                Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, "SetFeature : " + utils.ByteArrayToHexString(buffer));
                bSuccess = HidD_SetFeature(m_hHandle, buffer, buffer.Length);
                if (!bSuccess)
                {
                    var lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error(); // GetLastError();
                    // Win32Exception supplies the system message text for the error code.
                    string errormessage = new System.ComponentModel.Win32Exception(lasterror).Message;
                    throw new System.Exception("Win32 Error 0x" + lasterror.ToString("X8") + ", " + errormessage);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes the output report, padded to the output report length,
        /// using HidD_SetOutputReport.
        /// </summary>
        /// <param name="data">Report data including the report ID.</param>
        /// <returns>True on success, False if there is no data.</returns>
        protected bool SetOutputReport(byte[] data)
        {
            // Same contract as SetFeatureReport, padded to the output report length and sent with
            // HidD_SetOutputReport over the control path rather than through the FileStream that
            // WriteReport uses.
            bool bSuccess = false;
            if (data.Length > 0)
            {               
                byte[] buffer = BuildOutputReporData(data);
                Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, "Set Output : " + utils.ByteArrayToHexString(buffer));
                bSuccess = HidD_SetOutputReport(m_hHandle, buffer
                                            , buffer.Length);
                if (!bSuccess)
                {
                    var lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error(); // GetLastError();
                    string errormessage = new System.ComponentModel.Win32Exception(lasterror).Message;
                    throw new System.Exception("Win32 Error 0x" + lasterror.ToString("X8") + ", " + errormessage);
                }
            }
            return bSuccess;
        }

        protected bool WriteReport(byte[] data)
        {
            // Returns false without writing when data is empty or the stream is closed; the write
            // blocks until done, and a failing write throws IOException instead of returning
            // false.
            var bSuccess = false;
            if (data.Length > 0 && m_fileStream != null &&m_fileStream.CanWrite)
            {
                var buffer = BuildOutputReporData(data);
                Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial,"USB Out : " + utils.ByteArrayToHexString(buffer));
                m_fileStream.Write(buffer, 0, buffer.Length);
                bSuccess = true;
            }
            return bSuccess;
        }


        protected bool GetFeatureReport(byte ID, out byte[] data)
        {
            // The buffer is sized to the feature length with the report ID first; before Open the
            // length is 0, so setting data[0] throws IndexOutOfRangeException.
            data = new byte[m_featureReportLength];
            data[0] = ID;
            var bSuccess = GetFeatureReport(data);
            // Failure throws, so this overload only ever returns true; data keeps the filled
            // buffer, which was also passed to HandleFeatureReportDataReceived.
            if (!bSuccess)
            {
                var lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error(); // GetLastError();
                string errormessage = new System.ComponentModel.Win32Exception(lasterror).Message;
                throw new System.Exception("Win32 Error 0x" + lasterror.ToString("X8") + ", " + errormessage);
            }
            return bSuccess;
        }

        /// <summary>
        /// Reads a Feature Report from the device.
        /// </summary>
        /// <param name="data">Buffer holding the report ID in its first byte; receives the report.</param>
        /// <returns>True on success, False on failure.</returns>
        protected bool GetFeatureReport(byte[] data)
        {
            bool bSuccess = false;

            // buffer aliases data, so the caller's array receives the report in place;
            // HidD_GetFeature takes the report ID from its first byte.
            byte[] buffer = data;
            bSuccess = HidD_GetFeature(m_hHandle, buffer, buffer.Length);
            
            if (bSuccess)
            {
                try
                {                    
                    // The whole buffer counts as read because HidD_GetFeature returns no byte
                    // count; exceptions from the handler are swallowed below.
                    var read = buffer.Length;
                    if (read > 0)
                    {
                        byte[] inputBuffer = new byte[read];
                        Array.Copy(buffer, 0, inputBuffer, 0, read);

                        HandleFeatureReportDataReceived(inputBuffer);
                    }                    
                }
                catch
                {
                }
            }
            else
            {
                // On failure this overload only logs and returns false; the overload taking a
                // report ID turns that into an exception.
                Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, DateTime.Now + ": Get Feature Failed! Win32 Error Code =  " + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
            return bSuccess;
        }

        protected byte[] BuildFeatureReporData(byte[] data)
        {
            // Example: feature length 9 and data {0x01, 0xAA} give {0x01, 0xAA, 0, 0, 0, 0, 0, 0,
            // 0}; 10 bytes of data throw, and before Open the length is 0, so any non-empty data
            // throws.
            byte[] dataToReturn = new byte[m_featureReportLength];
            if (data.Length <= m_featureReportLength)
            {
                System.Array.Copy(data, dataToReturn, data.Length);
            }
            else
            {
                throw new Exception("DATA length is large then the report size.");
            }
            return dataToReturn;
        }

        protected byte[] BuildOutputReporData(byte[] data)
        {
            // Same padding rule against the output length; with no output report the length is 0,
            // so any non-empty data throws.
            byte[] dataToReturn = new byte[m_outputReportLength];
            if (data.Length <= m_outputReportLength)
            {
                System.Array.Copy(data, dataToReturn, data.Length);
            }
            else
            {
                throw new Exception("DATA length is large then the report size.");
            }
            return dataToReturn;
        }

        /// <summary>
        /// Hooks with empty defaults; Hid overrides the input and state hooks, while feature
        /// reports read by GetFeatureReport reach only this one.
        /// </summary>
        protected virtual void HandleFeatureReportDataReceived(byte[] data){}
        protected virtual void HandleInputReportDataReceived(byte[] data) { }
        protected virtual void HandleStateChanged(bool isConnected) { }

        #endregion

        #region "Static Methods"

        /// <summary>
        /// Returns the index of the USB productID 
        /// </summary>
        /// <param name="strDevicePath">Device pathname</param>
        /// <param name="nVid">Vendor ID</param>
        /// <param name="nPidArray">Product ID Array List</param>
        /// <returns></returns>
        public static int getDevicePidIndex(string strDevicePath, UInt16 nVid, UInt16[] nPidArray)
        {
            // Matches by substring: vid 0x1234 with pid 0x00AB gives "vid_1234&pid_00ab"; the
            // search is case-sensitive, so only lowercase path segments match, and the first
            // matching array index wins.
            int nResult = -1;
            try
            {
                for (int i = 0; i < nPidArray.Length; i++)
                {
                    string strVidPid;
                    strVidPid = string.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPidArray[i]);
                    if (strDevicePath.IndexOf(strVidPid) >=0)
                    {
                        nResult = i;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }

            // Returns -1 when nothing matches, and also when a null path or array throws inside
            // the loop, since that exception is swallowed.
            return nResult;
        }

        /// <summary>
        /// Searches all connected HID devices for the given vendor ID and product IDs.
        /// </summary>
        /// <returns>A List of HIDDeviceInformation objects</returns>
        internal static List<HIDDeviceInformation> FindDevices(UInt16 nVid,UInt16[] nPidArray)
        {
            List<HIDDeviceInformation> oResult = new List<HIDDeviceInformation>();

            // Temporary result values.
            int memberIndex = 0;
            Guid hidGuid = Guid.Empty;
            string devicePathName;
            HidD_GetHidGuid(out hidGuid);

            // DIGCF_PRESENT limits the list to attached devices and DIGCF_DEVICEINTERFACE makes
            // hidGuid an interface class; the finally below frees the list.
            IntPtr deviceInfo = Win32Device.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, Win32Device.DigcfPresent | Win32Device.DigcfDeviceInterface);

            try
            {
                Win32Device.DevInfoData deviceInfoData = new Win32Device.DevInfoData();
                // Both Size fields must hold the struct size before the SetupDi calls, or those
                // calls fail.
                deviceInfoData.Size = (uint)sp.Marshal.SizeOf(deviceInfoData);
                Win32Device.DeviceInterfaceData deviceInterfaceData = new Win32Device.DeviceInterfaceData();
                deviceInterfaceData.Size = sp.Marshal.SizeOf(deviceInterfaceData);

                // Enumeration stops at the first index the call rejects, normally when no
                // interfaces remain.
                while (Win32Device.SetupDiEnumDeviceInterfaces(deviceInfo, 0, ref hidGuid, (uint)memberIndex, ref deviceInterfaceData) == true)
                {
                    // The same index fetches the device info element that the property query below
                    // needs.
                    Win32Device.SetupDiEnumDeviceInfo(deviceInfo, (uint)memberIndex, ref deviceInfoData);
                    devicePathName = Win32DeviceHelper.GetDevicePath(deviceInfo, ref deviceInterfaceData);

                    int nPidIndex = getDevicePidIndex(devicePathName, nVid, nPidArray);
                    if (nPidIndex >=0)
                    {
                        HIDDeviceInformation hidDeviceInformation = new HIDDeviceInformation();
                        hidDeviceInformation.DevicePath = devicePathName;
                        // ProductId comes from the matched array entry, not from the device.
                        hidDeviceInformation.ProductId = nPidArray[nPidIndex];

                            { // Query a device property; the result is not used.
                            // Buffers
                            Win32Device.DevPropKey devicePropertyKey;
                            devicePropertyKey.fmtid = new Guid(0x4340a6c5, 0x93fa, 0x4706, 0x97, 0x2c, 0x7b, 0x64, 0x80, 0x08, 0xa5, 0xa7);
                            devicePropertyKey.pid = 2;

                            uint DEVPROPTYPE = 0;             // PDEVPROPTYPE
                            byte[] pPropertyBuffer = new byte[16];    //PVOID
                            uint pPropertyBufferSize = 16;    //ULONG
                            uint RequiredSize = 16;            // PDWORD

                            Win32Device.SetupDiGetDevicePropertyW(deviceInfo, ref deviceInfoData, ref devicePropertyKey, ref DEVPROPTYPE, pPropertyBuffer, pPropertyBufferSize, ref RequiredSize, 0);
                        }
                        //Open a handle to the device.
                        IntPtr writeHandle = Win32Device.CreateFile(devicePathName, Win32Device.GenericRead | Win32Device.GenericWrite,
                            0, IntPtr.Zero, Win32Device.OpenExisting, Win32Device.FileFlagOverlapped, IntPtr.Zero);

                        // The builder has room for 128 characters and is passed as 128, which the
                        // string calls read as a byte count.
                        StringBuilder ReadBufferString = new StringBuilder(128);
                        string strData = "";
                        // If the device is already held open exclusively, the handle above is
                        // invalid and both string calls fail, leaving FriendlyName null.
                        if (HidD_GetProductString(writeHandle, ReadBufferString, 128))
                        {
                            hidDeviceInformation.FriendlyName = ReadBufferString.ToString();
                        }
                        // Kept as the base name for renamed duplicates; it holds whatever the
                        // builder contains after the product query.
                        strData = ReadBufferString.ToString();
                        // A serial number, when the device returns one, replaces the product
                        // string as FriendlyName.
                        if (HidD_GetSerialNumberString(writeHandle, ReadBufferString, 128))
                        {
                            hidDeviceInformation.FriendlyName = ReadBufferString.ToString();
                        }

                        Win32Device.CloseHandle(writeHandle);
                        // The friendly name needs to be unique so the user of the API can be sure they open the one they want.
                        int Count = 0;
                        // Each earlier entry with the same name bumps Count and renames the new
                        // entry to product plus Count; three devices with no serial and product
                        // "Pad" become "Pad", "Pad 1" (matches the first) and "Pad 2" (matches
                        // "Pad", then "Pad 1").
                        foreach (HIDDeviceInformation info in oResult)
                        {
                            if(info.FriendlyName == hidDeviceInformation.FriendlyName)
                            {
                                Count++;
                                hidDeviceInformation.FriendlyName = strData + " " + Count;
                            }
                        }                       


                        oResult.Add(hidDeviceInformation);
                    }

                    // Advances for every interface, matched or not, so the index stays aligned
                    // with the enumeration.
                    memberIndex++;
                }
            }
            finally
            {
                Win32Device.SetupDiDestroyDeviceInfoList(deviceInfo);
            }

            return oResult;
        }

        #endregion
    }
}
