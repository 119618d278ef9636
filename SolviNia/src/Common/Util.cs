/*
 * Provides the text, hex and Base64 conversions used with device data, and keeps the saved login
 * in the application settings. The credential is serialized to JSON, encrypted with Windows DPAPI
 * for the current user with the assembly's full name as extra entropy, Base64-encoded and saved at
 * once. Reading the credential reverses those steps. ShouldSaveLogin is persisted immediately in
 * the same way.
 */
using System;
using System.Linq;
using System.Text;
using SolviNia.Properties;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SolviNia.Common
{
    public static class Util
    {
        public static string ConvertByteToString(this byte[] source)
        {
            
            // A null array gives null rather than an empty string.
            return source == null ? null : Encoding.UTF8.GetString(source);
        }
        public static byte[] StringToByteArray(string hex)
        {
            // Each even index starts one two-character hex pair, so "0A1F" gives {0x0A, 0x1F}. An
            // odd-length string makes the last Substring throw, and a non-hex pair makes
            // Convert.ToByte throw.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        public static string ConvertByteToHexString(this byte[] source)
        {
            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
            StringBuilder sb = new StringBuilder(source.Length * 2);
            foreach (byte b in source)
                sb.AppendFormat("{0:X2}", b);
            return sb.ToString();
        }

        public static byte[] GetTLV(byte[] data, string OIDNode)
        {
            return TLV.getTagValue(data, OIDNode);
        }

        public static string GetBase64FromFile(string path)
        {
            return Convert.ToBase64String(File.ReadAllBytes(path));
        }

        private static string Protect(string str)
        {
            // Get additional entropy by using the executing assembly’s full name.
            byte[] additionalEntropy = Encoding.ASCII.GetBytes(Assembly.GetExecutingAssembly().FullName);
            byte[] stringOriginalByte = Encoding.UTF8.GetBytes(str);
            // Encrypt the data using additional entropy.
            return Convert.ToBase64String(ProtectedData.Protect(stringOriginalByte,
                    additionalEntropy, DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// This decrypts only under the same Windows user and the same assembly full name used by
        /// Protect. Otherwise ProtectedData.Unprotect throws CryptographicException.
        /// </summary>
        public static string Unprotect(string str)
        {
            byte[] stringProtectedByte = Convert.FromBase64String(str);
            // Get additional entropy by using the executing assembly's full name.
            byte[] additionalEntropy = Encoding.ASCII.GetBytes(Assembly.GetExecutingAssembly().FullName);
            // Decrypt the data using additional entropy.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(stringProtectedByte,
                additionalEntropy, DataProtectionScope.CurrentUser));
        }

        public static RSCredential RSLoginCredential
        {
            get
            {
                var cred = Settings.Default.Credential;
                if (string.IsNullOrEmpty(cred))
                {
                    // When nothing is saved, callers get blank fields rather than null, so reading
                    // the credential never returns null from this branch.
                    return new RSCredential() { userName = "", password = "", customerCode = "" };
                }
                else
                {
                    return JsonConvert.DeserializeObject<RSCredential>(Unprotect(cred));
                }
            }
            set
            {
                // Every assignment encrypts and saves immediately, so the stored login is replaced
                // as soon as it is set.
                Settings.Default.Credential = Protect(JsonConvert.SerializeObject(value));
                Settings.Default.Save();
            }
        }

        public static bool ShouldSaveLogin
        {
            get
            {
                return Settings.Default.CredShouldSave;
            }
            set
            {
                Settings.Default.CredShouldSave = value;
                Settings.Default.Save();
            }
        }
    }
}
