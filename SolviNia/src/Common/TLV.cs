using System;

namespace SolviNia.Common
{
    /// <summary>
    /// Reads BER-TLV data: tags of one or more bytes, lengths in short or long form.
    /// </summary>
    public static class TLV
    {
        /// <summary>
        /// Follows a dotted path of tags through constructed tags, so "E3.E1.C2" reads C2 inside E1
        /// inside E3, and returns the value of the last tag; null when a tag on the path is not there.
        /// </summary>
        public static byte[] getTagValue(byte[] data, string OIDNode)
        {
            byte[] value = data;
            foreach (string tag in OIDNode.Split('.'))
            {
                if (value == null)
                    return null;
                value = findTag(value, tag);
            }
            return value;
        }

        /// <summary>
        /// Returns the value of the first tag of this level named tag, or null.
        /// </summary>
        private static byte[] findTag(byte[] data, string tag)
        {
            int index = 0;
            while (index < data.Length)
            {
                int tagStart = index;
                // A first byte with all five low bits set is followed by more tag bytes, the last without bit 8.
                if ((data[index++] & 0x1F) == 0x1F)
                    while ((data[index++] & 0x80) == 0x80) { }
                string name = BitConverter.ToString(data, tagStart, index - tagStart).Replace("-", "");
                int length = data[index++];
                // In the long form the low bits give how many length bytes follow.
                if (length > 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < count; i++)
                        length = (length << 8) | data[index++];
                }
                if (string.Equals(name, tag, StringComparison.OrdinalIgnoreCase))
                {
                    byte[] value = new byte[length];
                    Array.Copy(data, index, value, 0, length);
                    return value;
                }
                index += length;
            }
            return null;
        }
    }
}
