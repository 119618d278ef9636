/*
 * Stand-in for the reader SDK's MMS messages, in this stand-in's own plain format: a header of
 * three bytes (the message type, then the command, high byte first) and a payload of BER-TLV
 * parameters, each named by the hex text of its tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MTUSDKNET
{
    public enum MMSCommand : ushort
    {
        GetDeviceInfo = 0x0101,
        GetLoadedKeys = 0x0102,
        GetKeySlotInfo = 0x0103,
        GetChallenge = 0x0104,
        UpdateKey = 0x0105,
        SetActiveImage = 0x0106,
        SendFirmware = 0x0201,
        SendImage = 0x0202,
        SendEMVConfig = 0x0203
    }

    /// <summary>
    /// The parameter tags of the stand-in's messages.
    /// </summary>
    public static class MMSTag
    {
        public const string SerialNumber = "81";
        public const string FirmwareVersion = "82";
        public const string KeySlot = "83";
        public const string KSI = "84";
        public const string KSN = "85";
        public const string Challenge = "86";
        public const string Token = "87";
        public const string ImageSlot = "88";
        /// <summary>
        /// E3{ E1{ E1{ E1{ C2: 4 bytes } } } }, bytes 2-3 of C2 the bitmap of loaded key slots.
        /// </summary>
        public const string LoadedKeys = "89";
        public const string ConfigId = "8A";
        /// <summary>
        /// Why the reader refused a request, in an error reply.
        /// </summary>
        public const string Reason = "8F";
    }

    public class MMSMessage
    {
        public const byte Request = 0x01;
        public const byte Response = 0x02;
        public const byte Error = 0x03;

        public MMSMessage(byte type, MMSCommand command, MMSPayload payload)
        {
            Type = type;
            Command = command;
            Payload = payload.GetBytes();
        }

        internal MMSMessage(byte[] message)
        {
            Type = message[0];
            Command = (MMSCommand)(message[1] << 8 | message[2]);
            Payload = message.Skip(3).ToArray();
        }

        public byte Type { get; }
        public MMSCommand Command { get; }
        public byte[] Payload { get; }

        public byte[] GetBytes()
        {
            return new byte[] { Type, (byte)((ushort)Command >> 8), (byte)Command }.Concat(Payload).ToArray();
        }
    }

    public class MMSResponse
    {
        private readonly MMSMessage message;

        public MMSResponse(MMSMessage message)
        {
            this.message = message;
        }

        public byte[] getPayload()
        {
            return message.Payload;
        }
    }

    /// <summary>
    /// The parameters of a message, by tag.
    /// </summary>
    public class MMSPayload : Dictionary<string, byte[]>
    {
        public byte[] getParamValue(string tag)
        {
            byte[] value;
            return TryGetValue(tag, out value) ? value : null;
        }

        public byte[] GetBytes()
        {
            return this.SelectMany(p => Tlv.Encode(p.Key, p.Value)).ToArray();
        }
    }

    public static class MessageParser
    {
        public static MMSMessage GetMessage(byte[] message)
        {
            return new MMSMessage(message);
        }

        /// <summary>
        /// Reads the parameters of a payload; null when it has none.
        /// </summary>
        public static MMSPayload GetResponsePayload(byte[] payload)
        {
            if (payload == null || payload.Length == 0)
                return null;
            var parameters = new MMSPayload();
            int index = 0;
            while (index < payload.Length)
            {
                var tlv = Tlv.Read(payload, ref index);
                parameters[tlv.Key] = tlv.Value;
            }
            return parameters;
        }
    }

    /// <summary>
    /// BER-TLV: tags of one or more bytes, lengths in short or long form.
    /// </summary>
    internal static class Tlv
    {
        internal static byte[] Encode(string tag, byte[] value)
        {
            var tagBytes = Enumerable.Range(0, tag.Length / 2).Select(i => Convert.ToByte(tag.Substring(i * 2, 2), 16));
            var length = value.Length < 0x80 ? new[] { (byte)value.Length }
                : value.Length < 0x100 ? new byte[] { 0x81, (byte)value.Length }
                : new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length };
            return tagBytes.Concat(length).Concat(value).ToArray();
        }

        internal static KeyValuePair<string, byte[]> Read(byte[] data, ref int index)
        {
            int tagStart = index;
            if ((data[index++] & 0x1F) == 0x1F)
                while ((data[index++] & 0x80) == 0x80) { }
            string tag = BitConverter.ToString(data, tagStart, index - tagStart).Replace("-", "");
            int length = data[index++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = length << 8 | data[index++];
            }
            var value = new byte[length];
            Array.Copy(data, index, value, 0, length);
            index += length;
            return new KeyValuePair<string, byte[]>(tag, value);
        }
    }
}
