using System;

namespace FENLAFEN
{
    /// <summary>
    /// Parses the text form of device replies.
    /// </summary>
    public static class MTParser
    {
        /// <summary>
        /// Reads each pair of hex digits as one byte, so "0A1F" gives {0x0A, 0x1F}.
        /// </summary>
        public static byte[] getByteArrayFromHexString(string hexString)
        {
            byte[] result = new byte[hexString.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return result;
        }
    }
}
