using MTUSDKNET;
using SolviNia.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace SolviNia.Device
{
    /// <summary>
    /// Device manager: lists the readers and runs each reader operation through the reader SDK, with the
    /// tokens of the key service where the reader needs one.
    /// </summary>
    public class RCDevice
    {
        #region Types
        /// <summary>
        /// What an opened reader tells about itself.
        /// </summary>
        public class RCDeviceDiscoverInfo
        {
            public string Name { get; set; }
            public string SerialNumber { get; set; }
            public string FirmwareVersion { get; set; }
        }

        /// <summary>
        /// A key slot as the reader reports it.
        /// </summary>
        public class RCMMSKeyInfo
        {
            public string KeySlot { get; set; }
            public string KSI { get; set; }
            public string KSN { get; set; }
        }

        /// <summary>
        /// The outcome of an operation; error holds the reason when result is false.
        /// </summary>
        public class RCResult
        {
            public bool result { get; set; }
            public string error { get; set; }
        }

        /// <summary>
        /// A reader's reply message; Data.StringValue is its hex text.
        /// </summary>
        public class RCMMSResponse
        {
            public RCMMSData Data { get; set; }
        }

        public class RCMMSData
        {
            public string StringValue { get; set; }
        }
        #endregion

        #region Reader
        public List<IDevice> GetDeviceList()
        {
            return DeviceDiscovery.GetDeviceList();
        }

        /// <summary>
        /// Opens the reader and hands on its information, or null when it cannot be opened;
        /// connectionChanged hears each change of the connection.
        /// </summary>
        public void OpenDevice(IDevice device, Action<RCDeviceDiscoverInfo> deviceInfo, Action<bool> connectionChanged)
        {
            deviceInfo(device.Open(connectionChanged) ? GetDeviceInfo(device) : null);
        }

        public void CloseDevice(IDevice device)
        {
            device.Close();
        }

        public void ResetDevice(IDevice device)
        {
            device.Reset();
        }

        /// <summary>
        /// The reader's information, or null when it refuses; refused then hears its reason.
        /// </summary>
        private RCDeviceDiscoverInfo GetDeviceInfo(IDevice device, Action<RCResult> refused = null)
        {
            var reply = Send(device, MMSCommand.GetDeviceInfo, new MMSPayload());
            if (reply.Type != MMSMessage.Response)
            {
                refused?.Invoke(ToResult(reply));
                return null;
            }
            var parameters = MessageParser.GetResponsePayload(reply.Payload);
            return new RCDeviceDiscoverInfo
            {
                Name = device.Name,
                SerialNumber = Encoding.ASCII.GetString(parameters.getParamValue(MMSTag.SerialNumber)),
                FirmwareVersion = Encoding.ASCII.GetString(parameters.getParamValue(MMSTag.FirmwareVersion))
            };
        }
        #endregion

        #region Keys
        /// <summary>
        /// The reader's reply to a read of its loaded keys.
        /// </summary>
        public RCMMSResponse GetKeysLoadedInfo(IDevice device)
        {
            var reply = device.SendMessage(Request(MMSCommand.GetLoadedKeys, new MMSPayload()));
            return new RCMMSResponse { Data = new RCMMSData { StringValue = reply.ConvertByteToHexString() } };
        }

        public RCMMSKeyInfo GetKeySlotInfo(IDevice device, string slot)
        {
            var reply = MessageParser.GetResponsePayload(Send(device, MMSCommand.GetKeySlotInfo, new MMSPayload { { MMSTag.KeySlot, Util.StringToByteArray(slot) } }).Payload);
            var ksi = reply.getParamValue(MMSTag.KSI);
            var ksn = reply.getParamValue(MMSTag.KSN);
            return new RCMMSKeyInfo { KeySlot = slot, KSI = ksi == null ? null : Encoding.ASCII.GetString(ksi), KSN = ksn == null ? null : ksn.ConvertByteToHexString() };
        }

        /// <summary>
        /// Loads the key named by ksi into the slot of keyInfo, with a token that the key service
        /// makes for the reader's serial and challenge.
        /// </summary>
        public void UpdateKey(IDevice device, string ksi, RCMMSKeyInfo keyInfo, Action<RCResult> result)
        {
            try
            {
                var challenge = MessageParser.GetResponsePayload(Send(device, MMSCommand.GetChallenge, new MMSPayload()).Payload).getParamValue(MMSTag.Challenge);
                var token = RCServiceClient.getKeyUpdateToken(new RSKeyUpdateTokenRequest
                {
                    protocol = "MMS",
                    deviceSN = GetDeviceInfo(device).SerialNumber,
                    deviceChallenge = challenge.ConvertByteToHexString(),
                    keySlotID = keyInfo.KeySlot,
                    currentKSN = keyInfo.KSN,
                    targetKSI = ksi
                });
                result(ToResult(Send(device, MMSCommand.UpdateKey, new MMSPayload { { MMSTag.Token, Util.StringToByteArray(token.updateToken) } })));
            }
            catch (RSException ex)
            {
                result(new RCResult { result = false, error = ex.ErrorMessage });
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Sends one EMV configuration file with a token that the key service makes for the reader
        /// and the file (its bytes as Base64). A reader that refuses ends with a false result and its
        /// reason; a failed service call ends the task with its RSException.
        /// </summary>
        public Task UpdateEMVFile(IDevice device, string configId, byte[] data, Action<RCResult> result, Action<int> progress)
        {
            return Task.Run(() =>
            {
                var info = GetDeviceInfo(device, result);
                if (info == null)
                    return;
                var token = RCServiceClient.getEMVUpdateToken(new RSEMVTokenRequest
                {
                    protocol = "MMS",
                    deviceSN = info.SerialNumber,
                    emvConfigData = Convert.ToBase64String(data)
                });
                var request = new MMSPayload { { MMSTag.ConfigId, Encoding.ASCII.GetBytes(configId) }, { MMSTag.Token, Util.StringToByteArray(token.token) } };
                result(ToResult(SendFile(device, MMSCommand.SendEMVConfig, request, data, progress)));
            });
        }

        public Task UpdateFW(IDevice device, string path, Action<RCResult> result, Action<int> progress)
        {
            return SendFile(device, MMSCommand.SendFirmware, new MMSPayload(), path, result, progress);
        }

        /// <summary>
        /// Sends an image into slot slotIndex + 1, the first of the four image slots being index 0.
        /// </summary>
        public Task UpdateImage(IDevice device, string path, int slotIndex, Action<RCResult> result, Action<int> progress)
        {
            return SendFile(device, MMSCommand.SendImage, new MMSPayload { { MMSTag.ImageSlot, new[] { (byte)(slotIndex + 1) } } }, path, result, progress);
        }

        /// <summary>
        /// Makes slot the image the reader shows after its next reset, 0 being its own image.
        /// </summary>
        public bool UpdateActiveImageSlot(IDevice device, int slot)
        {
            return ToResult(Send(device, MMSCommand.SetActiveImage, new MMSPayload { { MMSTag.ImageSlot, new[] { (byte)slot } } })).result;
        }

        private Task SendFile(IDevice device, MMSCommand command, MMSPayload request, string path, Action<RCResult> result, Action<int> progress)
        {
            return Task.Run(() =>
            {
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(path);
                }
                catch (Exception ex)
                {
                    result(new RCResult { result = false, error = ex.Message });
                    return;
                }
                result(ToResult(SendFile(device, command, request, data, progress)));
            });
        }

        private MMSMessage SendFile(IDevice device, MMSCommand command, MMSPayload request, byte[] data, Action<int> progress)
        {
            return MessageParser.GetMessage(device.SendFile(Request(command, request), data, progress));
        }
        #endregion

        private MMSMessage Send(IDevice device, MMSCommand command, MMSPayload request)
        {
            return MessageParser.GetMessage(device.SendMessage(Request(command, request)));
        }

        private static byte[] Request(MMSCommand command, MMSPayload parameters)
        {
            return new MMSMessage(MMSMessage.Request, command, parameters).GetBytes();
        }

        /// <summary>
        /// A reply is a success unless it is an error reply, whose reason becomes the error.
        /// </summary>
        private RCResult ToResult(MMSMessage reply)
        {
            if (reply.Type == MMSMessage.Response)
                return new RCResult { result = true };
            var reason = MessageParser.GetResponsePayload(reply.Payload)?.getParamValue(MMSTag.Reason);
            return new RCResult { result = false, error = reason == null ? null : Encoding.UTF8.GetString(reason) };
        }
    }
}
