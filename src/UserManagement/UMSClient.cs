/*
 * Static client for the user management service. Each method builds an endpoint from UMSBaseUrl, a
 * service path and an action, sends it through HttpClientCoreUtility or HttpClientUtility, and
 * returns the resulting tuple. UMSBaseUrl starts empty and must be set before any call. Most
 * methods turn any thrown exception into a ServiceUnavailable tuple carrying the exception message
 * and a null HttpClientException. IsTokenRevoked and RefreshToken let exceptions escape and throw
 * when the call fails. Methods that take a group reject a null group with ArgumentNullException
 * before any request is made.
 */
using System;
using System.Net;
using System.Net.Http;
using LandeRen.Foundation.Common;
using LandeRen.Foundation.HttpClient;
using LandeRen.Foundation.Web;
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Common.UserMgnt.Exception;

namespace LandeRen.Foundation.UserManagement
{
    public class UMSClient
    {
        /// <summary>
        /// This is static and shared by every call and thread, so changing it redirects all later
        /// requests.
        /// </summary>
        public static string UMSBaseUrl { get; set; } = string.Empty;

        /// <summary>
        /// Posts the credentials model to the login action under the auth service path. If the call
        /// throws, the caller receives (false, ServiceUnavailable, message, null) instead of an
        /// exception.
        /// </summary>
        public static Tuple<bool, HttpStatusCode, String, HttpClientException> UMSLogin(RequestContext context, UMSModel umsModel)
        {

            Tuple<bool, HttpStatusCode, string, HttpClientException> result = null;
            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_AUTH_SERVICE_URL, "login");

            try
            {
                result = HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, umsModel);
            }
            catch (Exception ex)
            {
                result = new Tuple<bool, HttpStatusCode, string, HttpClientException>(false, HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;
        }
        /// <summary>
        /// Uses the public service path with the changePasswordFirstLogin action, not the auth path
        /// that login uses.
        /// </summary>
        public static Tuple<bool, HttpStatusCode, String, HttpClientException> UMSChangePassword(RequestContext context, UMSChangePasswordModel umsModel)
        {

            Tuple<bool, HttpStatusCode, string, HttpClientException> result = null;

            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_PUBLIC_SERVICE_URL, "changePasswordFirstLogin");

            try
            {
                result = HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, umsModel);
            }
            catch (Exception ex)
            {
                result = new Tuple<bool, HttpStatusCode, string, HttpClientException>(false, HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;

        }

        /// <summary>
        /// Creates a group by sending it with PUT to groups/ through HttpClientUtility, together
        /// with the requesting user's details, which default to null.
        /// </summary>
        public static Tuple<bool, HttpStatusCode, String, HttpClientException> CreateUMSSecurityGroup(RequestContext context, UMSGroupInfo umsGroup, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            if (umsGroup == null) { throw new ArgumentNullException("umsGroup", "Parameter umsGroup is null"); }
            Tuple<bool, HttpStatusCode, string, HttpClientException> result = null;

            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, "groups/");

            try
            {

                result = HttpClientUtility.DoPut(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, umsGroup, requstingUserDetails);

            }
            catch (Exception ex)
            {
                result = new Tuple<bool, HttpStatusCode, string, HttpClientException>(false, HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;
        }


        /// <summary>
        /// The group is identified by appending groupName to the path, so groupName "Admins"
        /// targets groups/Admins. The result tuple has no success flag, and callers must judge by
        /// the status code.
        /// </summary>
        public static Tuple<HttpStatusCode, String, HttpClientException> DeleteUMSSecurityGroup(RequestContext context, UMSGroupInfo umsGroup, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
            if (umsGroup == null) { throw new ArgumentNullException("umsGroup", "Parameter umsGroup is null"); }
            Tuple<HttpStatusCode, string, HttpClientException> result = null;

            string endPoint = HttpClientCoreUtility.CreateEndpoint(
                UMSBaseUrl, 
                CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, 
                "groups/" + umsGroup.groupName
            );

            try
            {
                result = HttpClientUtility.DoDelete(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, requstingUserDetails);

            }
            catch (Exception ex)
            {
                result = new Tuple<HttpStatusCode, string, HttpClientException>( HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;
        }

		/// <summary>
		/// This overload takes no group, so it GETs the groups/ collection itself. The next
		/// overload appends a group name to fetch one group.
		/// </summary>
		public static Tuple<HttpStatusCode, String, HttpClientException> GetUMSSecurityGroup(RequestContext context, SOLRAZOUserAuthDetails requstingUserDetails = null)
        {
			Tuple<HttpStatusCode, string, HttpClientException> result = null;

			string endPoint = HttpClientCoreUtility.CreateEndpoint(
				UMSBaseUrl,
                CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL,
				"groups/"
			);

			try
			{
                result = HttpClientCoreUtility.DoGet(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, requstingUserDetails);
            }
            catch (Exception ex)
            {
                result = new Tuple<HttpStatusCode, string, HttpClientException>(HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;
        }

		public static Tuple<HttpStatusCode, String, HttpClientException> GetUMSSecurityGroup(RequestContext context, UMSGroupInfo umsGroup, SOLRAZOUserAuthDetails requstingUserDetails = null)
		{
			if (umsGroup == null) { throw new ArgumentNullException("umsGroup", "Parameter umsGroup is null"); }
			Tuple<HttpStatusCode, string, HttpClientException> result = null;

			string endPoint = HttpClientCoreUtility.CreateEndpoint(
				UMSBaseUrl,
				CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL,
                "groups/" + umsGroup.groupName
            );

			try
			{
				result = HttpClientCoreUtility.DoGet(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, requstingUserDetails);
			}
			catch (Exception ex)
			{
				result = new Tuple<HttpStatusCode, string, HttpClientException>( HttpStatusCode.ServiceUnavailable, ex.Message, null);
			}
			return result;
		}
		/// <summary>
		/// Edit posts to the same groups/ endpoint that create uses. Only the verb differs: POST
		/// here, PUT for create.
		/// </summary>
		public static Tuple<bool, HttpStatusCode, String, HttpClientException> EditUMSSecurityGroup(RequestContext context, UMSGroupInfo umsGroup, SOLRAZOUserAuthDetails requstingUserDetails = null)
		{
			if (umsGroup == null) { throw new ArgumentNullException("umsGroup", "Parameter umsGroup is null"); }

			Tuple<bool, HttpStatusCode, string, HttpClientException> result = null;

			string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, "groups/");

			try
			{

				result = HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, umsGroup, requstingUserDetails);

			}
			catch (Exception ex)
			{
				result = new Tuple<bool, HttpStatusCode, string, HttpClientException>(false, HttpStatusCode.ServiceUnavailable, ex.Message, null);
			}
			return result;
		}

		/// <summary>
		/// There is no try/catch here, so exceptions from DoPost or StringContent propagate, and a
		/// null token fails in the StringContent constructor. A false Item1 throws
		/// UserManagementException. Otherwise the body in Item3 has to parse as a boolean such as
		/// "true" or "False", and any other body text is thrown as a plain Exception message.
		/// </summary>
		public static bool IsTokenRevoked(RequestContext context, string umsToken)
        {
            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, "isTokenRevoked");
            Tuple<bool, HttpStatusCode, String, HttpClientException> result = HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, new StringContent(umsToken));
            if (!result.Item1)
            {
                throw new UserManagementException(CONST.USER_MANAGEMENT_SERVICE_UNAVIALABLE);
            }
            bool ret;
            if (!bool.TryParse(result.Item3, out ret))
            {
                throw new Exception(result.Item3);
            }
            return ret;
        }

		/// <summary>
		/// Posts the current token and returns the response body as the new token. A failed call
		/// and an empty or null body both throw UserManagementException, but with different
		/// messages.
		/// </summary>
		public static string RefreshToken(RequestContext context, string umsToken)
        {
            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, "refreshToken");
            Tuple<bool, HttpStatusCode, String, HttpClientException> result = HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, new StringContent(umsToken));
            if (!result.Item1)
            {
                throw new UserManagementException(CONST.USER_MANAGEMENT_SERVICE_UNAVIALABLE);
            }

            string refreshedToken = result.Item3;
            if (string.IsNullOrEmpty(refreshedToken))
            {
                throw new UserManagementException(CONST.USER_MANAGEMENT_REFRESH_TOKEN_ERROR);
            }
            return refreshedToken;

        }

        /// <summary>
        /// The token comes first and the context second here, unlike the other methods. A
        /// successful call returns straight from inside the try, and result is only set when an
        /// exception is caught, including StringContent refusing a null token.
        /// </summary>
        public static Tuple<bool, HttpStatusCode, String, HttpClientException> UMSLogout(string umsToken, RequestContext context)
        {
            Tuple<bool, HttpStatusCode, string, HttpClientException> result = null;
            string endPoint = HttpClientCoreUtility.CreateEndpoint(UMSBaseUrl, CONST.ServiceEndPoints.USERMANAGEMENT_SERVICE_URL, "onLogout");
            try
            {
                return HttpClientCoreUtility.DoPost(context, ServiceType.USER_MANAGEMENT_SERVICE, endPoint, new StringContent(umsToken));

            }
            catch (Exception ex)
            {
                result = new Tuple<bool, HttpStatusCode, string, HttpClientException>(false, HttpStatusCode.ServiceUnavailable, ex.Message, null);
            }
            return result;
        }





    }




}
