using FENLAFEN;
using FENLAFEN.WindowsHID;
using MMXNET;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using TelsaLio;
using Xunit;

namespace SolviNia.Tests
{
    public class FenlafenTests
    {
        [Fact]
        public async Task ActionQueueRunsQueuedWorkInOrder()
        {
            var done = new ConcurrentQueue<int>();
            var queue = new ActionQueue<int>();
            _ = queue.Queue(() => { Thread.Sleep(200); done.Enqueue(1); return 1; });
            _ = queue.Queue(() => { done.Enqueue(2); return 2; });
            var last = queue.Queue(Task.FromResult(3));

            Assert.Equal(3, await last);
            Assert.Equal(new[] { 1, 2 }, done);
        }

        [Fact]
        public void DevicePidIndexFindsVendorAndProduct()
        {
            var path = @"\\?\hid#vid_0801&pid_2020#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

            Assert.Equal(1, PPHIDDevice.getDevicePidIndex(path, 0x0801, new ushort[] { 0x2010, 0x2020 }));
            Assert.Equal(-1, PPHIDDevice.getDevicePidIndex(path, 0x0801, new ushort[] { 0x2010 }));
        }

        [Fact]
        public void HexConversionsRoundTrip()
        {
            var bytes = MTParser.getByteArrayFromHexString("0aFF10");

            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, bytes);
            Assert.Equal("0AFF10", utils.ByteArrayToHexString(bytes));
        }
    }
}
