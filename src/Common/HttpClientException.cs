using Newtonsoft.Json.Linq;
using System.Net;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// A failed response: its body, and the error code the body names ("errorCode"), or the
    /// status name when the body names none.
    /// </summary>
    public class HttpClientException : System.Exception
    {
        public string ErrorCode { get; }

        public HttpClientException(HttpStatusCode statusCode, string body) : base(body)
        {
            try
            {
                ErrorCode = (string)JObject.Parse(body)["errorCode"];
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            ErrorCode = ErrorCode ?? statusCode.ToString();
        }
    }
}
