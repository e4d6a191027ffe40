/*
 * Internal generic contract that decodes a token string into T, optionally for a TenantId.
 */
namespace LandeRen.Foundation.Common.Web.Jwt
{
    interface IJwtParser<T>
    {
        T parseToken(string jwtToken);

        T parseToken(string jwtToken, TenantId tenantContext);
    }
}
