/*
 * Property keys read through PropertyLoader. The first five supply GenerateToken inputs when
 * arguments are null or empty, and the last sets token lifetime in milliseconds.
 */
namespace LandeRen.Foundation.Artemis.Jwt
{
    public static class JWTConstants
    {
        public const string CERTIFICATE_THUMBPRINT = "landeren.keystore.certThumbprint";
        public const string APPLICATION_AUTH_KEY = "landeren.keystore.authKey";
        public const string COMPONENT_NAME = "landeren.keystore.compName";
        public const string COMP_SERIAL_NUMBER = "landeren.keystore.serialNumber";
        public const string COMP_REQ_COUNTER = "landeren.keystore.requestCounter";
        public const string JWT_TOKEN_EXPIRY_TIME_OUT = "jwt.token.expiry.timeOut";
    }
}
