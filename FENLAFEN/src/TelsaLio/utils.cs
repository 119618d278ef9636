using System;

namespace TelsaLio
{
    /// <summary>
    /// Small helpers for logging device data.
    /// </summary>
    public static class utils
    {
        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ByteArrayToHexString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }
    }
}
