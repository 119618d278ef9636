/*
 * Carries a failed service call to callers, with the HTTP status in ErrorCode and a user-facing
 * text in ErrorMessage. RCServiceClient sets both after construction, and Exception.Message keeps
 * its default text.
 */
using System;
using System.Net;

namespace SolviNia.Common
{
    [Serializable]
    public class RSException : Exception
    {
        public RSException()
        {

        }
        private string _message { get; set; }

        public string ErrorMessage
        {
            get { return _message; }
            set => _message = value;
        }

        private HttpStatusCode _errorCode {get; set;}
        public HttpStatusCode ErrorCode
        {
            get { return _errorCode; }
            set => _errorCode = value;
        }
    }
}
