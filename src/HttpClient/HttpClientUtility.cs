/*
 * Static helpers for authenticated HTTP calls from one service to another. Each request method
 * rejects a null endpoint, asks GetDefaultHeaders for a message, attaches a multipart, JSON or
 * empty body, sends it through Client or DoSendTask, and parses the reply into a tuple. The static
 * constructor runs once before any of these and sets the shared state that the token code uses:
 * the strong crypto flag, the registered property sources, an initialized CryptoManagerPBE, and
 * TLS 1.2 for the whole process. GetServiceAuthToken keeps one JWT signer per issuer, under a
 * lock.
 */
using LandeRen.Foundation.Common;
using static LandeRen.Foundation.Common.CONST;
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Common.Web.Jwt;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto;
using LandeRen.Foundation.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;

namespace LandeRen.Foundation.HttpClient
{
    public sealed class HttpClientUtility : HttpClientCoreUtility
    {
        private static readonly PropertyLoader propertyLoader = new PropertyLoader();
        private static readonly CryptoManagerPBE cryptoManager = new CryptoManagerPBE();
        /// <summary>
        /// The cache key is the issuer's AppName, compared without regard to case, so "Config" and
        /// "config" share one signer.
        /// </summary>
        private static readonly Dictionary<string, JwtServiceComponentAuthImpl> serviceImplDict = new Dictionary<string, JwtServiceComponentAuthImpl>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by the static constructor, and public so other code can read it.
        /// </summary>
        public static bool StrongCryptoIsEnabled = false;



        static HttpClientUtility()
        {
            // Ensure service (com.landeren.security.jwt) uses the correct cryptography settings
            // Set service settings to match setting of foundation
            var servicePropertySource = new DictionaryPropertySource();
            string enabledFeatures = propertyLoader.getProperty(CONST.PropertyName.ENABLED_FEATURES);
            // The test is a case-sensitive substring check; for example "strongCryptography,other"
            // gives true, while null, an empty string or "StrongCryptography" give false.
            StrongCryptoIsEnabled = !string.IsNullOrEmpty(enabledFeatures) && enabledFeatures.Contains(EnabledFeatureNames.STRONG_CRYPTOGRAPHY);
            // All three JWT settings take the same value, so the component tokens' attribute
            // checking and encryption, and user token encryption, turn on or off together with the
            // foundation's strong crypto feature.
            servicePropertySource["landeren.security.jwt.component.verify_attr"] = StrongCryptoIsEnabled.ToString();
            servicePropertySource[ComponentAuthConfiguration.ENCRYPT] = StrongCryptoIsEnabled.ToString();
            servicePropertySource["landeren.security.jwt.user.encrypt"] = StrongCryptoIsEnabled.ToString();
            propertyLoader.RegisterPropertySource(servicePropertySource);
            // The deployment ID source is built from DataPath.ROOT_INSTANCE and registered with
            // the same loader that ComponentAuthConfiguration later reads.
            propertyLoader.RegisterPropertySource(CommonAuthConfiguration.BuildDeploymentIDPropertySource(propertyLoader, DataPath.ROOT_INSTANCE));
            cryptoManager.init();

            
            // ServicePointManager.SecurityProtocol is process-wide, so this replaces the protocol
            // setting for every ServicePointManager-based connection in the process, not just for
            // this class.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        
        /// <summary>
        /// Sends fileStream as a multipart part named "file", plus an optional JSON part named
        /// "json", and returns what ParsePostResponse makes of the reply.
        /// </summary>
        public static Tuple<bool, System.Net.HttpStatusCode, string, HttpClientException> DoPostStream(RequestContext requestContext, ServiceType targetServiceType, string endpoint,
        Stream fileStream, string filename, object obj = null, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            #region Method Check Status Code
            // Only null is rejected here; an empty endpoint string passes this check.
            if (endpoint == null)
            {
                throw new ArgumentNullException("Endpoint", "Endpoint is null");
            }
            #endregion
            HttpRequestMessage message = GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Post, requstingUserDetails);

            MultipartFormDataContent multiPartForm = new MultipartFormDataContent();
            StreamContent content = new StreamContent(fileStream);
            content.Headers.Add("Content-Type", "application/octet-stream");
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            content.Headers.ContentDisposition.Name = "file";
            content.Headers.ContentDisposition.FileName = filename;
            // The part carries an explicit form-data disposition with name "file" and the given
            // filename, and an application/octet-stream content type.
            multiPartForm.Add(content, "file", filename);
            // Additional fields
            if (obj != null)
            {
                StringContent json = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
                json.Headers.Add("Content-Disposition", "form-data; name=\"json\"");
                multiPartForm.Add(json, "json");
            }
            message.Content = multiPartForm;
            // .Result blocks until the send completes, so a failure inside SendAsync reaches the
            // caller wrapped in an AggregateException.
            return ParsePostResponse(Client.SendAsync(message).Result);
        }

        /// <summary>
        /// Like DoPostStream but with no JSON part; instead, each dictionary entry is added as a
        /// header on the multipart content.
        /// </summary>
        public static Tuple<bool, System.Net.HttpStatusCode, string, HttpClientException> DoPostImages(RequestContext requestContext, ServiceType targetServiceType, string endpoint,
          Stream fileStream, string filename, Dictionary<string,string> headerValuesToadd, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            #region Method Check Status Code
            if (endpoint == null)
            {
                throw new ArgumentNullException("Endpoint", "Endpoint is null");
            }
            #endregion
            HttpRequestMessage message = GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Post, requstingUserDetails);

            MultipartFormDataContent multiPartForm = new MultipartFormDataContent();
            StreamContent content = new StreamContent(fileStream);
            content.Headers.Add("Content-Type", "application/octet-stream");
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            content.Headers.ContentDisposition.Name = "file";
            content.Headers.ContentDisposition.FileName = filename;
            multiPartForm.Add(content, "file", filename);

            // Headers line fields
            foreach(KeyValuePair<String,String> headerline in headerValuesToadd)
            {
                multiPartForm.Headers.Add(headerline.Key, headerline.Value);
            }
            message.Content = multiPartForm;
            return ParsePostResponse(Client.SendAsync(message).Result);
        }


        public static Tuple<bool, System.Net.HttpStatusCode, string, HttpClientException> DoPut(RequestContext requestContext, ServiceType targetServiceType, string endpoint, object obj = null, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            #region Method Check Status Code
            if (endpoint == null)
            {
                throw new ArgumentNullException("Endpoint", "Endpoint Is null");
            }
            #endregion

            HttpRequestMessage message = GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Put, requstingUserDetails);
            // With obj null the request is sent with no body at all, not an empty JSON object.
            message.Content = obj != null ? new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json") : null;
            return ParsePostResponse(DoSendTask(message));
        }

        /// <summary>
        /// Returns a three-item tuple from ParseGetResponse, unlike the POST and PUT helpers, which
        /// return four items.
        /// </summary>
        public static Tuple<System.Net.HttpStatusCode, string, HttpClientException> DoDelete(RequestContext requestContext, ServiceType targetServiceType, string endpoint, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            #region Method Check Status Code
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint", "endpoint Is null");
            }
            #endregion

            HttpRequestMessage message = GetDefaultHeaders(requestContext, targetServiceType, endpoint, HttpMethod.Delete, requstingUserDetails);
            return ParseGetResponse(DoSendTask(message));
        }

        /// <summary>
        /// Returns "Bearer " followed by a signed token for the payload of subject, audience and
        /// optional user details, or an empty string if any step throws.
        /// </summary>
        internal static string GetServiceAuthToken(ServiceType issuer, ServiceType subject, ServiceType audience, SOLRAZOUserAuthDetails solrazoUserAuthDetails = null)
        {
            string serviceToken = String.Empty;

            try
            {
                JwtServiceComponentAuthImpl serviceImpl;
                // The lock makes the check and the insert one step, so concurrent callers with the
                // same issuer end up with a single signer instance.
                lock (serviceImplDict)
                {
                    if (!serviceImplDict.ContainsKey(issuer.AppName))
                    {
                        // Each signer is built over the shared propertyLoader and cryptoManager
                        // that the static constructor has already set up.
                        serviceImplDict.Add(issuer.AppName, new JwtServiceComponentAuthImpl(issuer, new ComponentAuthConfiguration(propertyLoader, cryptoManager)));
                    }
                    serviceImpl = serviceImplDict[issuer.AppName];
                }
                CatPayload payload = new CatPayload(subject, audience, solrazoUserAuthDetails);
                serviceToken = SERVICEAUTHTOKEN_PREFIX + serviceImpl.generateToken(payload);
            }
            catch (Exception e)
            {
                string sSource = issuer.AppName;
                // On failure the error message is written to the Windows event log under a source
                // named after the issuer's AppName, and that source is created on first use.
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, "LandeRen.Foundation.Common.HttpClientUtility");
                }

                EventLog.WriteEntry(sSource, e.Message);
            }
            // Callers must check for an empty string, since a failure in token generation is
            // logged here and not rethrown.
            return serviceToken;
        }
    }
}
