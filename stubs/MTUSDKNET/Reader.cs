/*
 * Stand-in for a card reader (a device): it keeps its state in memory - serial, firmware, key
 * slots 2000-200F, images in slots 1-4 and the active image slot, EMV configuration files by
 * config id - and answers each MMS request from that state.
 * A key-update token is the text "slot|KSI|serial|challenge"; it is taken only when it names this
 * reader and the challenge the reader last handed out. An EMV file is taken only with a token that
 * is the SHA-256 of "serial|Base64 of the file".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MTUSDKNET
{
    internal class Reader : IDevice
    {
        internal class KeySlot
        {
            internal string KSI;
            internal byte[] KSN;
        }

        private static readonly Random random = new Random();
        private Action<bool> connectionChanged;
        private byte[] challenge;

        internal bool IsOpen;
        internal readonly string SerialNumber;
        internal string FirmwareVersion = "1.0.0";
        internal byte[] Firmware;
        internal readonly Dictionary<string, KeySlot> KeySlots = new Dictionary<string, KeySlot>();
        /// <summary>
        /// Images by slot 1-4; slot 0 is the reader's own image.
        /// </summary>
        internal readonly byte[][] Images = new byte[5][];
        internal int ActiveImageSlot;
        internal readonly Dictionary<string, byte[]> EmvFiles = new Dictionary<string, byte[]>();

        internal Reader(string serialNumber)
        {
            SerialNumber = serialNumber;
            KeySlots["2000"] = new KeySlot { KSI = "9010010", KSN = NewKSN() };
        }

        public string Name => "Reader " + SerialNumber;

        public bool Open(Action<bool> connectionChanged)
        {
            this.connectionChanged = connectionChanged;
            SetOpen(true);
            return true;
        }

        public void Close()
        {
            SetOpen(false);
        }

        public void Reset()
        {
            challenge = null;
            SetOpen(false);
        }

        public byte[] SendMessage(byte[] request)
        {
            var message = MessageParser.GetMessage(request);
            var parameters = MessageParser.GetResponsePayload(message.Payload) ?? new MMSPayload();
            if (!IsOpen)
                return Error(message.Command, "Device is not open");
            switch (message.Command)
            {
                case MMSCommand.GetDeviceInfo:
                    return Reply(message.Command, new MMSPayload { { MMSTag.SerialNumber, Encoding.ASCII.GetBytes(SerialNumber) }, { MMSTag.FirmwareVersion, Encoding.ASCII.GetBytes(FirmwareVersion) } });
                case MMSCommand.GetLoadedKeys:
                    int bitmap = KeySlots.Keys.Sum(slot => 1 << Convert.ToInt32(slot.Substring(3), 16));
                    var c2 = new byte[] { 0, 0, (byte)(bitmap >> 8), (byte)bitmap };
                    return Reply(message.Command, new MMSPayload { { MMSTag.LoadedKeys, Tlv.Encode("E3", Tlv.Encode("E1", Tlv.Encode("E1", Tlv.Encode("E1", Tlv.Encode("C2", c2))))) } });
                case MMSCommand.GetKeySlotInfo:
                    var slotId = parameters.getParamValue(MMSTag.KeySlot);
                    KeySlot key;
                    if (slotId == null || !KeySlots.TryGetValue(Hex(slotId), out key))
                        return Error(message.Command, "Key slot is not loaded");
                    return Reply(message.Command, new MMSPayload { { MMSTag.KeySlot, slotId }, { MMSTag.KSI, Encoding.ASCII.GetBytes(key.KSI) }, { MMSTag.KSN, key.KSN } });
                case MMSCommand.GetChallenge:
                    challenge = new byte[8];
                    random.NextBytes(challenge);
                    return Reply(message.Command, new MMSPayload { { MMSTag.Challenge, challenge } });
                case MMSCommand.UpdateKey:
                    return UpdateKey(Encoding.UTF8.GetString(parameters.getParamValue(MMSTag.Token) ?? new byte[0]).Split('|'));
                case MMSCommand.SetActiveImage:
                    var activeSlot = parameters.getParamValue(MMSTag.ImageSlot);
                    if (activeSlot == null || activeSlot[0] > 4)
                        return Error(message.Command, "No such image slot");
                    ActiveImageSlot = activeSlot[0];
                    return Reply(message.Command, new MMSPayload());
                default:
                    return Error(message.Command, "Unknown command");
            }
        }

        public byte[] SendFile(byte[] request, byte[] data, Action<int> progress)
        {
            var message = MessageParser.GetMessage(request);
            var parameters = MessageParser.GetResponsePayload(message.Payload) ?? new MMSPayload();
            if (!IsOpen)
                return Error(message.Command, "Device is not open");
            int sent = 0;
            do
            {
                sent = Math.Min(sent + 1024, data.Length);
                progress?.Invoke(data.Length == 0 ? 100 : (int)(sent * 100L / data.Length));
            } while (sent < data.Length);

            switch (message.Command)
            {
                case MMSCommand.SendFirmware:
                    Firmware = data;
                    break;
                case MMSCommand.SendImage:
                    var imageSlot = parameters.getParamValue(MMSTag.ImageSlot);
                    if (imageSlot == null || imageSlot[0] < 1 || imageSlot[0] > 4)
                        return Error(message.Command, "No such image slot");
                    Images[imageSlot[0]] = data;
                    break;
                case MMSCommand.SendEMVConfig:
                    var configId = parameters.getParamValue(MMSTag.ConfigId);
                    var token = parameters.getParamValue(MMSTag.Token);
                    byte[] expected;
                    using (var sha = SHA256.Create())
                        expected = sha.ComputeHash(Encoding.UTF8.GetBytes(SerialNumber + "|" + Convert.ToBase64String(data)));
                    if (configId == null || token == null || !token.SequenceEqual(expected))
                        return Error(message.Command, "The token does not match this file and device");
                    EmvFiles[Encoding.ASCII.GetString(configId)] = data;
                    break;
                default:
                    return Error(message.Command, "Unknown file");
            }
            return Reply(message.Command, new MMSPayload());
        }

        /// <summary>
        /// Takes a token of slot, KSI, serial and challenge.
        /// </summary>
        private byte[] UpdateKey(string[] token)
        {
            if (token.Length != 4 || token[2] != SerialNumber)
                return Error(MMSCommand.UpdateKey, "The token is not for this device");
            if (challenge == null || token[3] != Hex(challenge))
                return Error(MMSCommand.UpdateKey, "The token does not answer the device challenge");
            challenge = null;
            KeySlots[token[0]] = new KeySlot { KSI = token[1], KSN = NewKSN() };
            return Reply(MMSCommand.UpdateKey, new MMSPayload());
        }

        private void SetOpen(bool open)
        {
            IsOpen = open;
            connectionChanged?.Invoke(open);
        }

        private static byte[] NewKSN()
        {
            var ksn = new byte[10];
            random.NextBytes(ksn);
            return ksn;
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        private static byte[] Reply(MMSCommand command, MMSPayload payload)
        {
            return new MMSMessage(MMSMessage.Response, command, payload).GetBytes();
        }

        private static byte[] Error(MMSCommand command, string reason)
        {
            return new MMSMessage(MMSMessage.Error, command, new MMSPayload { { MMSTag.Reason, Encoding.UTF8.GetBytes(reason) } }).GetBytes();
        }
    }
}
