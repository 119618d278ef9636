/*
 * Stand-in for the remote key service (a server that can't be had here): an HTTP server on
 * 127.0.0.1 with the four calls of RCServiceClient. Accounts and keys come from keyservice.json
 * beside it, and the Basic auth user is "customerCode/userName". Each answer is computed from the
 * request and that data:
 *   GET  api/Key                 the keys
 *   POST api/Key/token           updateToken, the hex of "slot|KSI|device serial|challenge", for a listed KSI
 *   POST api/EmvConfig/transform one bin per worksheet of an .xlsx: configId the sheet's name, config its bytes
 *   POST api/EmvConfig/token     token, the hex of the SHA-256 of "deviceSN|emvConfigData"
 * A failed call answers with code, message and magTranID.
 * Start: KeyService.exe PORT
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs
{
    public class KeyService
    {
        private class ServiceError : Exception
        {
            internal readonly int Status;

            internal ServiceError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keyservice.json")));

        public static void Main(string[] args)
        {
            new KeyService().Start(int.Parse(args[0]));
            Console.WriteLine("Key service stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            JObject reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                if (!SignedIn(context.Request.Headers["Authorization"]))
                    throw new ServiceError(401, "The user name or password is not right");
                reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body.Length > 0 ? JObject.Parse(body) : new JObject());
            }
            catch (Exception ex)
            {
                status = ex is ServiceError ? ((ServiceError)ex).Status : 400;
                reply = new JObject { ["code"] = status.ToString(), ["message"] = ex.Message };
            }
            reply["magTranID"] = Guid.NewGuid().ToString();
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private bool SignedIn(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
                return false;
            var user = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            return data["accounts"].Any(a => user == a["customerCode"] + "/" + a["userName"] + ":" + a["password"]);
        }

        private JObject Answer(string method, string path, JObject request)
        {
            if (method == "GET" && path.EndsWith("/api/Key"))
                return new JObject { ["keys"] = data["keys"] };
            if (method == "POST" && path.EndsWith("/api/Key/token"))
            {
                var ksi = (string)request["targetKSI"];
                if (!data["keys"].Any(k => (string)k["ksi"] == ksi))
                    throw new ServiceError(400, "No key with KSI " + ksi);
                var token = string.Join("|", request["keySlotID"], ksi, request["deviceSN"], request["deviceChallenge"]);
                return new JObject { ["updateToken"] = Hex(Encoding.UTF8.GetBytes(token)), ["isRawCommand"] = false };
            }
            if (method == "POST" && path.EndsWith("/api/EmvConfig/transform"))
                return new JObject { ["bins"] = Transform(Convert.FromBase64String((string)request["fileBase64"])) };
            if (method == "POST" && path.EndsWith("/api/EmvConfig/token"))
            {
                using (var sha = SHA256.Create())
                    return new JObject { ["token"] = Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(request["deviceSN"] + "|" + request["emvConfigData"]))) };
            }
            throw new ServiceError(404, "No such call: " + method + " " + path);
        }

        /// <summary>
        /// One bin per worksheet of the workbook, in the workbook's order.
        /// </summary>
        private static JArray Transform(byte[] workbookFile)
        {
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace relationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            XNamespace package = "http://schemas.openxmlformats.org/package/2006/relationships";
            using (var zip = new ZipArchive(new MemoryStream(workbookFile)))
            {
                var targets = Read(zip, "xl/_rels/workbook.xml.rels").Elements(package + "Relationship")
                    .ToDictionary(r => (string)r.Attribute("Id"), r => (string)r.Attribute("Target"));
                return new JArray(Read(zip, "xl/workbook.xml").Descendants(main + "sheet").Select(sheet =>
                {
                    var target = targets[(string)sheet.Attribute(relationship + "id")];
                    var sheetFile = new MemoryStream();
                    using (var stream = zip.GetEntry(target.StartsWith("/") ? target.Substring(1) : "xl/" + target).Open())
                        stream.CopyTo(sheetFile);
                    return new JObject { ["configId"] = (string)sheet.Attribute("name"), ["config"] = Convert.ToBase64String(sheetFile.ToArray()) };
                }));
            }
        }

        private static XElement Read(ZipArchive zip, string name)
        {
            using (var stream = zip.GetEntry(name).Open())
                return XElement.Load(stream);
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
