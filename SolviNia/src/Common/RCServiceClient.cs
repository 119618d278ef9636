/*
 * Wraps the remote key service in static methods that share one RestClient. Each call picks a
 * credential, resets the client's Basic authenticator, sends the request and turns the JSON reply
 * into a response object. A 200 reply is returned. Any other status raises RSException, whose text
 * comes from the reply's message and magTranID when the body has them, and otherwise from the HTTP
 * status description or the transport error. Callers must set CredentialToUse or ShouldUsePublic
 * before the first call, because every method reads the credential without a null check.
 */
using System;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using System.Net;

namespace SolviNia.Common
{
    public static class RCServiceClient
    {
        public static RestClient client = new RestClient("https://gateway.service.example/rs3");
        public static int RequestTimeout = 1000;
        #region Endpoints
        /// <summary>
        /// This holds the last key list that parsed on a 200 reply, and it stays null until the
        /// first such reply.
        /// </summary>
        public static RSKeyInfo Keylist;
        /// <summary>
        /// The event is raised with a null sender and the new list, only after a successful parse
        /// in getKeyList.
        /// </summary>
        public static event EventHandler<RSKeyInfo> KeyUpdated;
        public static bool ShouldUsePublic { get; set; }
        public static RSCredential CredentialToUse { get; set; }
        private static RSCredential PublicCredential = new RSCredential { userName = "public.user@mail.example", password = "<PUBLIC_PASSWORD>", customerCode = "<PUBLIC_CUSTOMER_CODE>" };
        public static RSKeyInfo getKeyList()
        {
            var request = new RestRequest("api/Key");
            // The public credential is assigned into CredentialToUse, not chosen locally, so it
            // stays in effect for later calls even after ShouldUsePublic is cleared, until a
            // caller assigns another credential.
            if (ShouldUsePublic) CredentialToUse = PublicCredential;
            // The Basic user name joins the customer code and the user name with a slash, so
            // customer C1 and user a@b give "C1/a@b". A null password is sent as an empty one.
            client.Authenticator = new HttpBasicAuthenticator(CredentialToUse.customerCode + "/" + CredentialToUse.userName, CredentialToUse.password ?? "");
            IRestResponse response = client.Get(request);
            // Success needs both a 200 status and no transport error text from RestSharp.
            if (response.StatusCode == HttpStatusCode.OK && string.IsNullOrEmpty(response.ErrorMessage))
            {
                
                // If the body does not parse, Keylist keeps its previous value, KeyUpdated is not
                // raised, and RSException carries the parse error.
                try
                {
                    Keylist = Newtonsoft.Json.JsonConvert.DeserializeObject<RSKeyInfo>(response.Content);
                    if(KeyUpdated != null)
                    {
                        KeyUpdated.Invoke(null, Keylist);
                    }
                }
                catch (Exception ex)
                {
                    throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = ex.Message };
                }
                
                return Keylist;
            }
            else
            {
                // The error path parses the body only to get the service's own message for the
                // exception text.
                RSKeyInfo responseKeyInfo = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    try
                    {
                        responseKeyInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<RSKeyInfo>(response.Content);
                    }
                    catch (Exception)
                    {
                        // When the body is not JSON, the status description is used, or the
                        // transport error when there is no description.
                        throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = response.StatusDescription == null ? response.ErrorMessage: response.StatusDescription };
                    }

                }
                else
                {
                    throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = response.StatusDescription == null ? response.ErrorMessage : response.StatusDescription };
                }
                // With message "Bad key" and magTranID "X1", the text becomes "Bad key\r\nMessage
                // ID: X1". An empty message falls back to the status description.
                throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = string.IsNullOrEmpty(responseKeyInfo.message) ? response.StatusDescription : responseKeyInfo.message + "\r\nMessage ID: " + responseKeyInfo.magTranID };
            }
        }

        public static RSKeyUpdateToken getKeyUpdateToken(RSKeyUpdateTokenRequest requestParam)
        {
            var request = new RestRequest("api/Key/token");
            if (ShouldUsePublic) CredentialToUse = PublicCredential;
            client.Authenticator = new HttpBasicAuthenticator(CredentialToUse.customerCode + "/" + CredentialToUse.userName, CredentialToUse.password ?? "");
            // AddJsonBody serializes requestParam itself for the request body.
            request.AddJsonBody(requestParam);
            IRestResponse response = client.Post(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Unlike getKeyList, parse errors are not caught here, so a malformed body
                // surfaces as the Json.NET exception instead of RSException.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<RSKeyUpdateToken>(response.Content);
            }
            else
            {
                RSKeyUpdateToken responseObj = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<RSKeyUpdateToken>(response.Content);
                }
                else
                {
                    throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = response.StatusDescription == null ? response.ErrorMessage : response.StatusDescription };
                }
                RSException ex = new RSException();
                ex.ErrorCode = response.StatusCode;
                // This text also leads with the service code, so code 40 with message "Bad" and ID
                // "X1" gives "Code: 40\r\nMessage: Bad\r\nMessage ID: X1".
                ex.ErrorMessage = string.IsNullOrEmpty(responseObj.message) ? response.StatusDescription : "Code: "+ responseObj.code + "\r\nMessage: " + responseObj.message + "\r\nMessage ID: " + responseObj.magTranID  ;
                throw ex;
            }
        }

        /// <summary>
        /// This posts the Base64 spreadsheet to the transform endpoint, and on 200 returns the
        /// converted binaries, whose config property decodes each one to bytes.
        /// </summary>
        public static RSXLConverterResponse covertFile(RSXLConverter coverterParam)
        {
            
            var request = new RestRequest("api/EmvConfig/transform");
            if (ShouldUsePublic) CredentialToUse = PublicCredential;
            client.Authenticator = new HttpBasicAuthenticator(CredentialToUse.customerCode + "/" + CredentialToUse.userName, CredentialToUse.password ?? "");
            request.AddJsonBody(coverterParam);
            
            IRestResponse response = client.Post(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<RSXLConverterResponse>(response.Content);
            }
            else
            {
                RSXLConverterResponse responseObj = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    // A non-JSON error body throws the Json.NET exception here before any
                    // RSException is built.
                    responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<RSXLConverterResponse>(response.Content);
                }
                else
                    throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = response.StatusDescription == null ? response.ErrorMessage : response.StatusDescription };
                throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = string.IsNullOrEmpty(responseObj.message) ? response.StatusDescription : responseObj.message +"\r\nMessage ID: " + responseObj.magTranID };


            }
        }

        /// <summary>
        /// This posts the device's configuration data for a token and follows the same success and
        /// error rules as covertFile.
        /// </summary>
        public static RSEMVTokenResponse getEMVUpdateToken(RSEMVTokenRequest requestParam)
        {
            var request = new RestRequest("api/EmvConfig/token", Method.POST);
            if (ShouldUsePublic) CredentialToUse = PublicCredential;
            client.Authenticator = new HttpBasicAuthenticator(CredentialToUse.customerCode + "/" + CredentialToUse.userName, CredentialToUse.password ?? "");

            request.AddJsonBody(requestParam);
            IRestResponse response = client.Post(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<RSEMVTokenResponse>(response.Content);
            }
            else
            {
                RSEMVTokenResponse responseObj = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<RSEMVTokenResponse>(response.Content);
                }
                else 
                    throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = response.StatusDescription == null ? response.ErrorMessage : response.StatusDescription };
                throw new RSException() { ErrorCode = response.StatusCode, ErrorMessage = string.IsNullOrEmpty(responseObj.message) ? response.StatusDescription : responseObj.message + "\r\nMessage ID: " + responseObj.magTranID };
            }
        }

        #endregion
    }
    /// <summary>
    /// Util stores this type as JSON, so these property names are the keys in the saved login.
    /// </summary>
    public class RSCredential
    {
        public string userName { get; set; }
        public string password { get; set; }
        public string customerCode { get; set; }
    }
}
