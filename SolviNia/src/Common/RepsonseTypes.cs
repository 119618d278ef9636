/*
 * Defines the JSON shapes exchanged with the remote key service. These are the request bodies for
 * key-update tokens, configuration tokens and spreadsheet conversion, and the replies for key
 * lists, tokens and converted binaries. Json.NET fills the reply types from the body and writes
 * the request types with their property names exactly as spelled here. Every reply type carries
 * code, message and magTranID, which RCServiceClient folds into its error text when a call does
 * not return 200.
 */
using System;
using System.Collections.Generic;

namespace SolviNia.Common
{
    public class RSKey
    {
        public int id { get; set; }
        public string keyName { get; set; }
        public string description { get; set; }
        public string keySlotNamePrefix { get; set; }
        /// <summary>
        /// Tokens are requested by KSI, so this value is what a caller copies from a listed key
        /// into a token request.
        /// </summary>
        public string ksi { get; set; }
        public string protocol { get; set; }

    }
    /// <summary>
    /// This is the body of the key list reply; keys stays null when the reply has no keys array.
    /// </summary>
    public class RSKeyInfo
    {
        public string magTranID { get; set; }
        public string customerTransactionId { get; set; }
        public List<RSKey> keys { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }
    /// <summary>
    /// fileBase64 holds the whole spreadsheet file as Base64, which Util.GetBase64FromFile
    /// produces.
    /// </summary>
    public class RSXLConverter
    {
        public string protocol { get; set; }
        public string fileBase64 { get; set; }
        public bool isLegacyExcel { get; set; }
    }

    public class RSXLConvertBinData
    {
        /// <summary>
        /// Because this property is private, Json.NET does not bind it by default, so it gets its
        /// value only through the public config setter.
        /// </summary>
        private object _config { get; set; }
        public string configId { get; set; }
        public string hashId { get; set; }
        public string timeStamp { get; set; }
        /// <summary>
        /// The setter stores whatever it receives, a Base64 string when Json.NET fills it, and the
        /// getter decodes it again on every read, returning a byte array typed as object. A read
        /// throws if the stored value is null or is not a string.
        /// </summary>
        public object config {
            get
            {
                return Convert.FromBase64String((string)_config);
            }
            set
            {
                _config = value;
            }
        }

    }
    public class RSXLConverterResponse
    {
        public string magTranID { get; set; }
        public string configName { get; set; }
        public string version { get; set; }
        public string StatusCode { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public List<RSXLConvertBinData> bins { get; set; }
    }

    public class RSEMVTokenResponse
    {
        public string magTranID { get; set; }
        public string token { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// deviceSN and emvConfigData are sent as plain strings, with any encoding left to the caller.
    /// </summary>
    public class RSEMVTokenRequest
    {
        public string protocol { get; set; }
        public string ksi { get; set; }
        public string keyDerivationData { get; set; }
        public string keyDerivationAlgorithm { get; set; }
        public string deviceSN { get; set; }
        public string emvConfigData { get; set; }
    }

    public class RSKeyUpdateToken
    {
        public string magTranID { get; set; }
        public string customerTransactionId { get; set; }
        public string updateToken { get; set; }
        /// <summary>
        /// This is kept as a string, so the raw JSON text of the flag is not parsed into a bool.
        /// </summary>
        public string isRawCommand { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }

    public class RSKeyUpdateTokenRequest
    {
        public string protocol { get; set; }
        public string productName { get; set; }
        public string keyDerivationData { get; set; }
        public string keyRestriction { get; set; }
        public string transportKeyID { get; set; }
        public string deviceChallenge { get; set; }
        public string deviceSN { get; set; }
        public string keySlotID { get; set; }
        public string currentKSN { get; set; }
        public string targetKSI { get; set; }
    }

}
