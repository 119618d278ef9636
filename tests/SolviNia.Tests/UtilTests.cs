/*
 * xUnit tests for the Util helpers: a saved login credential round trip through Settings.Default,
 * hex and byte conversions, TLV lookup by dotted tag path, KEY_MAP flag descriptions, and base64
 * encoding of a file's contents. The login test mutates shared application settings and resets the
 * save flag at its end.
 */
using SolviNia.Common;
using SolviNia.DynaFlex;
using SolviNia.Properties;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SolviNia.Tests
{
    public class UtilTests
    {
        [Fact]
        public void SavedLoginRoundTrips()
        {
            // An empty stored credential must make the getter return three empty fields.
            Settings.Default.Credential = "";
            var blank = Util.RSLoginCredential;
            Assert.Equal(new[] { "", "", "" }, new[] { blank.customerCode, blank.userName, blank.password });

            Util.RSLoginCredential = new RSCredential { customerCode = "C100", userName = "opérateur@mail.example", password = "p:w/dß" };
            Util.ShouldSaveLogin = true;
            // Reload rereads persisted values, so the following read proves the credential was
            // saved rather than held in memory.
            Settings.Default.Reload();

            var saved = Util.RSLoginCredential;
            Assert.NotEqual("", Settings.Default.Credential);
            Assert.Equal(new[] { "C100", "opérateur@mail.example", "p:w/dß" }, new[] { saved.customerCode, saved.userName, saved.password });
            Assert.True(Util.ShouldSaveLogin);
            // Restoring the flag keeps the shared setting from leaking into later runs.
            Util.ShouldSaveLogin = false;
        }

        [Fact]
        public void HexConversions()
        {
            Assert.Equal(new byte[] { 0x0A, 0x1F }, Util.StringToByteArray("0A1F"));
            Assert.Equal("0AFF", new byte[] { 0x0A, 0xFF }.ConvertByteToHexString());
            // An odd-length string leaves half a byte, so conversion must throw.
            Assert.ThrowsAny<ArgumentException>(() => Util.StringToByteArray("0A1"));
        }

        [Fact]
        public void GetTLVFollowsThePath()
        {
            // E3{ E1{ E1{ 9F10: 01, E1{ C2: 00 00 04 01 } } } }, with one long-form length.
            var tree = Util.StringToByteArray("E311E10FE10D9F100101E18106C20400000401");

            Assert.Equal(new byte[] { 0, 0, 4, 1 }, Util.GetTLV(tree, "E3.E1.E1.E1.C2"));
            Assert.Equal(new byte[] { 1 }, Util.GetTLV(tree, "E3.E1.E1.9F10"));
            // C2 sits deeper than this path, so the lookup returns null rather than searching
            // below it.
            Assert.Null(Util.GetTLV(tree, "E3.E1.C2"));
        }

        [Fact]
        public void KeyMapBitsGiveSlotNames()
        {
            // 0x0401 sets two flag bits, and the filter yields matching flags in enum value order.
            var map = (KEY_MAP)0x0401;
            var names = Enum.GetValues(typeof(KEY_MAP)).Cast<KEY_MAP>().Where(flag => (map & flag) == flag).Select(flag => TelsaLioUtils.GetDescription(flag));

            Assert.Equal(new[] { "2000", "200A" }, names);
        }

        [Fact]
        public void Base64FromFile()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 250 });

            // Three bytes make exactly 24 bits, giving four base64 characters with no padding.
            Assert.Equal("AQL6", Util.GetBase64FromFile(path));
            File.Delete(path);
        }
    }
}
