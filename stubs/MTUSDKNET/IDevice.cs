/*
 * Stand-in for the reader SDK (a device and its maker's SDK): a connected reader, with only what
 * the program's device manager calls.
 */
using System;

namespace MTUSDKNET
{
    public interface IDevice
    {
        /// <summary>
        /// The name shown in the device list.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Opens the reader; connectionChanged hears each change of the connection from then on.
        /// </summary>
        bool Open(Action<bool> connectionChanged);

        void Close();

        /// <summary>
        /// Sends one MMS request message and returns the reader's MMS reply message.
        /// </summary>
        byte[] SendMessage(byte[] request);

        /// <summary>
        /// Sends an MMS request message that names a file, then the file, reporting progress in percent;
        /// returns the reader's MMS reply message.
        /// </summary>
        byte[] SendFile(byte[] request, byte[] data, Action<int> progress);

        /// <summary>
        /// Restarts the reader, which drops the connection.
        /// </summary>
        void Reset();
    }
}
