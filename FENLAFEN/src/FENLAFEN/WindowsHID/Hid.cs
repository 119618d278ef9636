/*
 * Concrete device for callers: lists devices for a fixed vendor ID and one product ID, opens one
 * by path, sends through an output report when one exists and a feature report otherwise, and
 * re-raises PPHIDDevice's input and connection callbacks as events.
 */
using FENLAFEN.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENLAFEN.WindowsHID
{
    internal class Hid : PPHIDDevice
    {
        public Hid() : base() { }
        public event EventHandler<byte[]> InputReceived;
        public event EventHandler<bool> OnConnected;

        public static List<Tuple<String, String, Func<Hid>>> getList(UInt16 pid)
        {
            // Opening is deferred: each tuple carries a factory that calls FromID only when
            // invoked.
            return PPHIDDevice.FindDevices(0x801, new UInt16[] { pid }).Select(x => new Tuple<String, String, Func<Hid>>(x.FriendlyName, x.DevicePath, () => Hid.FromID(x.DevicePath))).ToList();
        }
        public static Hid FromID(String ID)
        {
            var device = new Hid();
            if (device.Open(ID))
                return device;
            // null means CreateFile failed; a preparsed-data failure throws HIDDeviceException
            // instead.
            return null;
        }

        /// <summary>
        /// Direction is always to the device by HID standards, this method does the right thing to send data to the device.
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public bool Send(byte[] Data)
        {
            if (IsOutputReportAvailable)
                return WriteReport(Data);
            else
                return SetFeatureReport(Data);
        }

        public bool Get(byte FeatureID, out byte[] Data)
        {
            return GetFeatureReport(FeatureID, out Data);
        }

        protected override void HandleInputReportDataReceived(byte[] data)
        {
            // Called from PPHIDDevice's input queue, so handlers run one at a time in arrival
            // order, off the reader loop.
            InputReceived?.Invoke(this, data);
        }

        protected override void HandleStateChanged(bool isConnected)
        {
            // Runs on whichever thread changed the state: the Open caller, the reader loop or the
            // Close caller.
            TelsaLio.Logger.Default.Log(TelsaLio.LoggerFlags.LogSerial, string.Format("USB Connection->({0})", isConnected));
            OnConnected?.Invoke(this, isConnected);
        }
    }
}
