using FENLAFEN;
using MTUSDKNET;
using SolviNia.Common;
using SolviNia.Device;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SolviNia.Tests
{
    [Collection("KeyService")]
    public class RCDeviceTests
    {
        private readonly RCDevice manager = new RCDevice();
        private readonly List<bool> connection = new List<bool>();

        private IDevice Open(int index)
        {
            var device = manager.GetDeviceList()[index];
            manager.OpenDevice(device, info => { }, connection.Add);
            return device;
        }

        [Fact]
        public void ListsAndOpensReaders()
        {
            var devices = manager.GetDeviceList();
            RCDevice.RCDeviceDiscoverInfo info = null;
            manager.OpenDevice(devices[1], i => info = i, connection.Add);

            Assert.Equal(2, devices.Select(d => d.Name).Distinct().Count());
            Assert.Equal("B7654321", info.SerialNumber);
            Assert.Equal(new[] { true }, connection);
        }

        [Fact]
        public void UpdateKeyLoadsTheSlot()
        {
            KeyServiceFixture.SignIn();
            var device = Open(0);
            RCDevice.RCResult result = null;
            var slot = manager.GetKeySlotInfo(device, "2000");

            manager.UpdateKey(device, "9011400", slot, r => result = r);

            Assert.True(result.result, result.error);
            // Read the way DynaFlexModel.getOIDValue reads it.
            var message = MessageParser.GetMessage(MTParser.getByteArrayFromHexString(manager.GetKeysLoadedInfo(device).Data.StringValue));
            var payload = MessageParser.GetResponsePayload(new MMSResponse(message).getPayload());
            var c2 = Util.GetTLV(payload.getParamValue("89"), "E3.E1.E1.E1.C2");
            Assert.Equal(1, c2[3] & 1);
            var updated = manager.GetKeySlotInfo(device, "2000");
            Assert.Equal("9011400", updated.KSI);
            Assert.NotEqual(slot.KSN, updated.KSN);
        }

        [Fact]
        public void UpdateKeyWithUnknownKSIGivesTheServiceText()
        {
            KeyServiceFixture.SignIn();
            var device = Open(0);
            RCDevice.RCResult result = null;

            manager.UpdateKey(device, "1234567", manager.GetKeySlotInfo(device, "2000"), r => result = r);

            Assert.False(result.result);
            Assert.StartsWith("Code: 400\r\nMessage: No key with KSI 1234567", result.error);
        }

        [Fact]
        public async Task EMVFileLandsUnderItsConfigId()
        {
            KeyServiceFixture.SignIn();
            var device = Open(1);
            RCDevice.RCResult result = null;
            var progress = new List<int>();

            await manager.UpdateEMVFile(device, "Contactless", new byte[] { 1, 2, 3 }, r => result = r, progress.Add);

            Assert.True(result.result, result.error);
            Assert.Equal(100, progress.Last());
            Assert.Equal(new byte[] { 1, 2, 3 }, ((Reader)device).EmvFiles["Contactless"]);
        }

        [Fact]
        public async Task EMVFileOnAClosedReaderGivesItsReason()
        {
            var device = Open(1);
            manager.CloseDevice(device);
            RCDevice.RCResult result = null;

            await manager.UpdateEMVFile(device, "Contactless", new byte[] { 1 }, r => result = r, p => { });

            Assert.False(result.result);
            Assert.Equal("Device is not open", result.error);
        }

        [Fact]
        public async Task FirmwareAndImageAreSent()
        {
            var device = Open(1);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[3000]);
            var results = new List<RCDevice.RCResult>();
            var progress = new List<int>();

            await manager.UpdateFW(device, path, results.Add, progress.Add);
            await manager.UpdateImage(device, path, 3, results.Add, progress.Add);
            await manager.UpdateFW(device, path + ".none", results.Add, progress.Add);
            File.Delete(path);

            Assert.Equal(new[] { true, true, false }, results.Select(r => r.result));
            Assert.Equal(new[] { 34, 68, 100, 34, 68, 100 }, progress);
            Assert.Equal(3000, ((Reader)device).Images[4].Length);
        }

        [Fact]
        public void ActiveSlotIsSetAndResetDropsTheConnection()
        {
            var device = Open(1);

            Assert.True(manager.UpdateActiveImageSlot(device, 2));
            Assert.Equal(2, ((Reader)device).ActiveImageSlot);
            manager.ResetDevice(device);
            Assert.Equal(new[] { true, false }, connection);
        }
    }
}
