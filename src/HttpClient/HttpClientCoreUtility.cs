using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace LandeRen.Foundation.HttpClient
{
    /// <summary>
    /// Sends JSON requests to internal services and reads their responses. Every request carries
    /// the calling service's signed service token (see GetDefaultHeaders).
    /// </summary>
    public class HttpClientCoreUtility
    {
        protected static System.Net.Http.HttpClient Client { get; } = new System.Net.Http.HttpClient();

        public static string CreateEndpoint(string baseUrl, string path, string endpoint)
        {
            return CreateEndpoint(baseUrl, path, endpoint, null);
        }

        /// <summary>
        /// baseUrl, path and endpoint joined by single slashes, then the query parameters, if any.
        /// </summary>
        public static string CreateEndpoint(string baseUrl, string path, string endpoint, Dictionary<string, string> queryParameters)
        {
            string url = string.Join("/", new[] { baseUrl.TrimEnd('/'), path.Trim('/'), endpoint }.Where(part => part != ""));
            if (queryParameters != null && queryParameters.Count > 0)
            {
                url += "?" + string.Join("&", queryParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            }
            return url;
        }

        /// <summary>
        /// Posts obj: HttpContent as it is, anything else as JSON.
        /// </summary>
        public static Tuple<bool, HttpStatusCode, string, HttpClientException> DoPost(RequestContext requestContext, ServiceType targetServiceType, string endpoint, object obj = null, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            HttpRequestMessage message = GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Post, requstingUserDetails);
            message.Content = obj as HttpContent ?? (obj == null ? null : new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json"));
            return ParsePostResponse(DoSendTask(message));
        }

        public static Tuple<HttpStatusCode, string, HttpClientException> DoGet(RequestContext requestContext, ServiceType targetServiceType, string endpoint, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            return ParseGetResponse(DoSendTask(GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Get, requstingUserDetails)));
        }

        /// <summary>
        /// A request that accepts JSON and carries, in Authorization, a service token with the
        /// calling service as issuer and subject, the target as audience, and the user's details.
        /// </summary>
        protected static HttpRequestMessage GetDefaultHeaders(RequestContext requestContext, ServiceType targetServiceType, string endpoint, HttpMethod method, SOLRAZOUserAuthDetails requstingUserDetails)
        {
            HttpRequestMessage message = new HttpRequestMessage(method, endpoint);
            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            message.Headers.TryAddWithoutValidation("Authorization", HttpClientUtility.GetServiceAuthToken(requestContext.CallingService, requestContext.CallingService, targetServiceType, requstingUserDetails));
            return message;
        }

        protected static HttpResponseMessage DoSendTask(HttpRequestMessage message)
        {
            return Client.SendAsync(message).Result;
        }

        /// <summary>
        /// Success, status, body, and for a failure the HttpClientException made from the body.
        /// </summary>
        protected static Tuple<bool, HttpStatusCode, string, HttpClientException> ParsePostResponse(HttpResponseMessage response)
        {
            Tuple<HttpStatusCode, string, HttpClientException> result = ParseGetResponse(response);
            return Tuple.Create(response.IsSuccessStatusCode, result.Item1, result.Item2, result.Item3);
        }

        protected static Tuple<HttpStatusCode, string, HttpClientException> ParseGetResponse(HttpResponseMessage response)
        {
            string body = response.Content.ReadAsStringAsync().Result;
            return Tuple.Create(response.StatusCode, body, response.IsSuccessStatusCode ? null : new HttpClientException(response.StatusCode, body));
        }
    }
}
