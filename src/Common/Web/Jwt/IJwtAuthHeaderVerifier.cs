/*
 * Internal contract that checks an authorization header, optionally against a given TenantId.
 */
namespace LandeRen.Foundation.Common.Web.Jwt
{
    interface IJwtAuthHeaderVerifier
    {
        bool ValidateAuthorizationHeader(string authHeader);

        bool ValidateAuthorizationHeader(string authHeader, TenantId tenantContext);
    }
}
