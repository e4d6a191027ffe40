/*
 * Holds the shared string constants for the foundation library: the bearer prefix for service
 * tokens, error message texts, property names looked up through the property loader, relative
 * service endpoint paths, feature flag names and the JWT lifetime setting. Other classes read
 * these values by name: HttpClientUtility reads ENABLED_FEATURES and checks it for
 * STRONG_CRYPTOGRAPHY, D reads LIBRARY_PATH, and LicensingClient builds its request URL from
 * LICENSE_SERVICE_URL.
 */
namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// Nested classes group the values by use, and HttpClientUtility imports this class with using
    /// static so it can refer to members such as SERVICEAUTHTOKEN_PREFIX unqualified.
    /// </summary>
    public class CONST
    {
        /* Web */
        public const string SERVICEAUTHTOKEN_PREFIX = "Bearer ";

        /* Web Errors */
        public const string AUTHORIZATION_HEADER_NOT_FOUND = "Authorization header was not found.";
        /// <summary>
        /// Error message texts for failures around the UMS token and tenant lookup.
        /// </summary>
        public const string UMS_TOKEN_NOT_FOUND_IN_COOKIE = "UMS token was not found in cookie";
        public const string UMS_TOKEN_NOT_VALID = "UMS Token is not valid";
        public const string TENANT_INFORMATION_NOT_FOUND = "Tenant information was not found.";
        public const string USER_MANAGEMENT_SERVICE_UNAVIALABLE = "Could not connect to User Management Service.";
        public const string USER_MANAGEMENT_REFRESH_TOKEN_ERROR = "Unable to refresh UMS token.";

        /// <summary>
        /// PropertyName members are public static fields, not const, so they are assigned when the
        /// class is first used and code can reassign them.
        /// </summary>
        public class PropertyName
        {
            public PropertyName() { }


            /// <summary>
            /// HttpClientUtility reads this property once, in its static constructor, and tests it
            /// for STRONG_CRYPTOGRAPHY by substring match.
            /// </summary>
            public static string ENABLED_FEATURES = "landeren.enabled.features";
            public static string INSTALL_PATH = "landeren.install.path";
            public static string DATA_PATH = "landeren.data.path";
            /// <summary>
            /// D combines this directory with the native DLL file name, and falls back to "." when
            /// the property is unset.
            /// </summary>
            public static string LIBRARY_PATH = "landeren.library.path";
            public static string LOGGING_FILE_PATH = "landeren.logging.path";
            public static string LOGGING_FILENAME = "landeren.logging.filename";
            public static string LOGGING_CONFIG_PATH = "landeren.logging.config";
            public static string AUTHENTICATION_MODE = "landeren.authentication.mode";

            /// <summary>
            /// External LDAP settings are named under the landeren. prefix, while the internal LDAP
            /// keys below have no such prefix.
            /// </summary>
            public static string EXTERNAL_LDAP_ADDR = "landeren.ldap.external.addr";
            public static string EXTERNAL_LDAP_PORT = "landeren.ldap.external.port";
            public static string EXTERNAL_LDAP_DOMAIN = "landeren.ldap.external.domain";
            public static string INTERNAL_LDAP_PARTITION = "internal.ldap.partition";
            public static string INTERNAL_LDAP_BASE_DN = "internal.ldap.base.dn";
            public static string INTERNAL_LDAP_USER_DN = "internal.ldap.user.dn";
            public static string INTERNAL_LDAP_GROUP_DN = "internal.ldap.group.dn";
            public static string INTERNAL_LDAP_PERMISSION_DN = "internal.ldap.permission.dn";
            public static string INTERNAL_LDAP_VERSIONS_DN = "internal.ldap.versions.dn";
            public static string INTERNAL_LDAP_USER_DN_SEARCH_ATTR = "internal.ldap.user.dn.search.attr";
            public static string INTERNAL_LDAP_PORT = "internal.ldap.port";
            public static string INTERNAL_LDAP_ADDR = "internal.ldap.url";
            public static string INTERNAL_LDAP_CHANGESET_JSON = "internal.ldap.changeset.json";
        };

        /// <summary>
        /// Relative paths, joined to a base URL by callers; LicensingClient, for example, passes
        /// LICENSE_SERVICE_URL to CreateEndpoint along with LicensingBaseUrl.
        /// </summary>
        public static class ServiceEndPoints
        {
            
            public const string LOG_SERVICES_URL = "/svc-fnd-log/services";
            public const string AUDITING_SERVICE_URL = "/svc-fnd-log/services/auditing";
            public const string LOGGING_SERVICE_URL = "/svc-fnd-log/services/logging";
            /// <summary>
            /// Unlike the other paths, this one ends in a slash, so anything appended to it must
            /// not begin with one.
            /// </summary>
            public const string CONFIG_SERVICES_URL = "/svc-fnd-config/services/";
            public const string CONFIG_SERVICE_URL = "/svc-fnd-config/services/config";
            public const string CONFIG_AGENTS_URL = "/svc-fnd-config/services/agents";
            public const string LICENSE_SERVICE_URL = "/svc-fnd-config/services/license";
            /// <summary>
            /// This path is under /public rather than /services, unlike the other config service
            /// paths here.
            /// </summary>
            public const string LICENSE_SERVER_STATUS_URL = "/svc-fnd-config/public/licenseServerStatus";
            public const string KEYMANAGEMENT_SERVICE_URL = "/svc-fnd-config/services/keymanagement";
            public const string LOGICAL_SERVICE_URL = "/svc-fnd-config/services/logical";
            public const string SERVICE_STATUS_URL = "/svc-fnd-config/services/status";
            public const string SERVICE_TYPES_URL = "/svc-fnd-config/services/types";

            public const string USERMANAGEMENT_AUTH_SERVICE_URL = "/svc-fnd-ums/auth/ums";
            public const string USERMANAGEMENT_PUBLIC_SERVICE_URL = "/svc-fnd-ums/public";
            public const string USERMANAGEMENT_SERVICES_URL = "/svc-fnd-ums/services";
            public const string USERMANAGEMENT_SERVICE_URL = "/svc-fnd-ums/services/ums";

            // Data Processing endpoints
            public const string DPI_ENDPOINT_URL = "/dcpi-ws";
        };

        /// <summary>
        /// The feature names are matched against the text of the ENABLED_FEATURES property.
        /// </summary>
        public static class EnabledFeatureNames
        {
            public const string STRONG_CRYPTOGRAPHY = "strongCryptography";
        }

        /// <summary>
        /// Name is the property key for the token expiry setting, and Default is its fallback
        /// value, kept as a string because property values are read as strings.
        /// </summary>
        public static class JWTLifeTime
        {
            public const string Name = "jwt.token.expiry.timeOut";
            public const string Default = "30000";
        }
    }


}
