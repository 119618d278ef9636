using SolviNia.Common;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace SolviNia.Tests
{
    [Collection("KeyService")]
    public class RCServiceClientTests
    {
        [Fact]
        public void GetKeyListSignsIn()
        {
            KeyServiceFixture.SignIn();
            RSKeyInfo raised = null;
            EventHandler<RSKeyInfo> handler = (s, e) => raised = e;
            RCServiceClient.KeyUpdated += handler;
            var list = RCServiceClient.getKeyList();
            RCServiceClient.KeyUpdated -= handler;

            Assert.Contains(list.keys, k => k.ksi == "9011400");
            Assert.Same(list, RCServiceClient.Keylist);
            Assert.Same(list, raised);
        }

        [Fact]
        public void GetKeyListWithWrongPasswordFails()
        {
            KeyServiceFixture.SignIn("wrong");

            var ex = Assert.Throws<RSException>(() => RCServiceClient.getKeyList());
            Assert.Equal(HttpStatusCode.Unauthorized, ex.ErrorCode);
            Assert.Matches("^The user name or password is not right\r\nMessage ID: [0-9a-f-]{36}$", ex.ErrorMessage);
        }

        [Fact]
        public void PublicAccountSignsIn()
        {
            KeyServiceFixture.SignIn("wrong");
            RCServiceClient.ShouldUsePublic = true;

            Assert.NotEmpty(RCServiceClient.getKeyList().keys);
            Assert.Equal("public.user@mail.example", RCServiceClient.CredentialToUse.userName);
        }

        [Fact]
        public void KeyUpdateTokenOnlyForListedKey()
        {
            KeyServiceFixture.SignIn();
            var request = new RSKeyUpdateTokenRequest { keySlotID = "2000", targetKSI = "9011400", deviceSN = "B1", deviceChallenge = "0102" };

            var token = RCServiceClient.getKeyUpdateToken(request);
            Assert.Equal("2000|9011400|B1|0102", Util.StringToByteArray(token.updateToken).ConvertByteToString());

            request.targetKSI = "1234567";
            var ex = Assert.Throws<RSException>(() => RCServiceClient.getKeyUpdateToken(request));
            Assert.Matches("^Code: 400\r\nMessage: No key with KSI 1234567\r\nMessage ID: ", ex.ErrorMessage);
        }

        [Fact]
        public void CovertFileGivesOneBinPerSheet()
        {
            KeyServiceFixture.SignIn();
            var sheets = new[] { "<worksheet>first</worksheet>", "<worksheet>second</worksheet>" };

            var response = RCServiceClient.covertFile(new RSXLConverter { fileBase64 = Convert.ToBase64String(Workbook("Contact", "Contactless", sheets)), protocol = "MMS" });

            Assert.Equal(new[] { "Contact", "Contactless" }, response.bins.Select(b => b.configId));
            Assert.Equal(sheets, response.bins.Select(b => ((byte[])b.config).ConvertByteToString()));
        }

        [Fact]
        public void EMVUpdateTokenIsGiven()
        {
            KeyServiceFixture.SignIn();

            var response = RCServiceClient.getEMVUpdateToken(new RSEMVTokenRequest { deviceSN = "B1", emvConfigData = "AQID" });

            Assert.Equal(64, response.token.Length);
        }

        /// <summary>
        /// A small .xlsx: a workbook naming two worksheets through its relationships.
        /// </summary>
        internal static byte[] Workbook(string firstName, string secondName, string[] sheets)
        {
            var file = new MemoryStream();
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                Add(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>"
                    + "<sheet name=\"" + firstName + "\" sheetId=\"1\" r:id=\"rId2\"/><sheet name=\"" + secondName + "\" sheetId=\"2\" r:id=\"rId1\"/></sheets></workbook>");
                Add(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Target=\"worksheets/sheet2.xml\"/><Relationship Id=\"rId2\" Target=\"/xl/worksheets/sheet1.xml\"/></Relationships>");
                Add(zip, "xl/worksheets/sheet1.xml", sheets[0]);
                Add(zip, "xl/worksheets/sheet2.xml", sheets[1]);
            }
            return file.ToArray();
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write(text);
        }
    }
}
