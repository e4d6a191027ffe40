/*
 * Asks the config service for a tenant's license and turns failures into licensing exceptions.
 * GetLicenseInfo checks the three static settings, posts the tenant, application and feature IDs
 * to the license endpoint, and deserializes a 200 reply into a LicenseResponse. A reply that
 * carries error data goes to ErrorResponse, which maps its error code to an exception type.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.HttpClient;
using LandeRen.Foundation.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LandeRen.Foundation.Licensing
{
    public class LicensingClient
    {
        /// <summary>
        /// The three static settings are shared across the process and must all be set before
        /// GetLicenseInfo is called.
        /// </summary>
        public static string LicensingBaseUrl { get; set; }
        public static string ApplicationName { get; set; }
        public static string LicenseFeatureId { get; set; }
        public static LicenseResponse GetLicenseInfo(RequestContext context)
        {
            Dictionary<string, string> licenseQuery = new Dictionary<string, string>();

            // The settings are checked in this order, so when several are missing the message
            // names the base URL first; whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(LicensingBaseUrl))
            {
                throw new LicenseNotVerifiedException("License service base url is not correctly configured.");
            }

            if (string.IsNullOrWhiteSpace(ApplicationName))
            {
                throw new LicenseNotVerifiedException("Application Name is not correctly configured.");
            }

            if (string.IsNullOrWhiteSpace(LicenseFeatureId))
            {
                throw new LicenseNotVerifiedException("LicenseFeatureId is not corectly configured.");
            }

            // The endpoint is LicensingBaseUrl joined with LICENSE_SERVICE_URL, with an empty
            // extra path and no query parameters.
            string licenseEndpoint = HttpClientUtility.CreateEndpoint(LicensingBaseUrl, CONST.ServiceEndPoints.LICENSE_SERVICE_URL, "", null);
            licenseQuery.Add("tenantId", context.TenantId);
            licenseQuery.Add("applicationId", ApplicationName);
            licenseQuery.Add("featureId", LicenseFeatureId);

            // The query dictionary is passed as the request object, so the three IDs go in the
            // POST body, and the request is marked as coming from CONFIG_SERVICE.
            var licenseResult = HttpClientUtility.DoPost(context, ServiceType.CONFIG_SERVICE, licenseEndpoint, licenseQuery);

            // Success needs both status 200 and a non-null body; any other status, 201 for
            // example, goes on to the error checks.
            if (licenseResult.Item2 == System.Net.HttpStatusCode.OK && licenseResult.Item3 != null)
            {
                return JsonConvert.DeserializeObject<LicenseResponse>(licenseResult.Item3);
            }
            else if (licenseResult.Item4 != null)
            {
                // ErrorResponse throws from inside every case, so the exception reaching the
                // caller is the one thrown there.
                throw ErrorResponse(context, licenseResult.Item4);
            }
            else
            {
                throw new LicenseNotVerifiedException("Error retrieving license info for tenant " + context.TenantId);
            }
        }

        private static Exception ErrorResponse(RequestContext context, LandeRen.Foundation.Common.HttpClientException exceptionData)
        {
            // The code is lowercased before matching, so "LICENSE_LIMIT_EXCEEDED" still gives
            // LicenseLimitException.
            switch (exceptionData.ErrorCode.ToLower())
            {
                case Constants.LicenseErrorConstants.License_Limit_Exceeded:
                    throw new LicenseLimitException("License limit exceeded for tenant " + context.TenantId + ".");
                case Constants.LicenseErrorConstants.License_ProductKey_Expired:
                    throw new LicenseExpiredException("License productKey is expired for tenant " + context.TenantId + ".");
                case Constants.LicenseErrorConstants.License_Server_NotFound:
                    throw new LicenseNotVerifiedException("License Server not found for tenant " + context.TenantId + ".");
                case Constants.LicenseErrorConstants.License_ProductKey_NotActivated:
                    throw new LicenseNotVerifiedException("License Product key is not activated for tenant " + context.TenantId + ".");
                case Constants.LicenseErrorConstants.License_ProductKey_NotValid:
                    throw new LicenseNotVerifiedException("License Product key is not valid for tenant " + context.TenantId + ".");
                // Any unmatched code, including "generic", gives a LicenseNotVerifiedException.
                default:
                    throw new LicenseNotVerifiedException("License can not be verified for tenant " + context.TenantId + ".");
            }
        }


    }

    public class Constants
    {

        public static class LicenseErrorConstants
        {
            public const string License_Limit_Exceeded = "license_limit_exceeded";
            public const string License_ProductKey_Expired = "license_productkey_expired";
            public const string License_Server_NotFound = "license_server_notfound";
            public const string License_ProductKey_NotActivated = "license_productkey_notactivated";
            public const string License_ProductKey_NotValid = "license_productkey_notvalid";
            /// <summary>
            /// Generic has no case of its own in ErrorResponse and is handled by the default
            /// branch.
            /// </summary>
            public const string Generic = "generic";
        }
    }
}
