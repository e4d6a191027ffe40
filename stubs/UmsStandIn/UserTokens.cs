// Stand-in for the user-management service: issues the user tokens it would issue.
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Common.WhiteboxAES;
using LandeRen.Foundation.Crypto.JWT;
using LandeRen.Foundation.Web;
using LandeRen.Foundation.Common;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace LandeRen.Foundation.StandIn
{
    public static class UserTokens
    {
        public const string VERSION = "de979883-da85-4e44-99f2-68367bbd630b";

        private static readonly KeyResolver keyResolver = KeyResolverFactory.GetInstance(AbstractAuthService.KEY_COMPONENT_ID);

        /// <summary>
        /// An HS256 user token from the global user-management service to itself.
        /// </summary>
        public static string Issue(string subject, string version, SOLRAZOUserAuthDetails user, DateTime expires)
        {
            string ums = JWTIdentity.Identity.Global(ServiceType.USER_MANAGEMENT_SERVICE).ToString();
            JwtPayload payload = new JwtPayload
            {
                ["iss"] = ums,
                ["aud"] = ums,
                ["sub"] = subject,
                ["jti"] = Guid.NewGuid().ToString(),
                ["exp"] = expires.GetTimeInSeconds(),
                ["UserAuthenticationTokenVersionID"] = version,
            };
            if (user != null)
            {
                payload["userAuthDetails"] = new Dictionary<string, object> { ["tenantId"] = user.tenantId };
            }
            return Sign(payload);
        }

        /// <summary>
        /// Signs the payload, which holds jti and exp, with the key KeyResolver derives from them.
        /// </summary>
        public static string Sign(JwtPayload payload)
        {
            List<Claim> keyClaims = new List<Claim> { new Claim("jti", (string)payload["jti"]), new Claim("exp", payload["exp"].ToString()) };
            byte[] key = keyResolver.ResolveSigningKey(keyClaims).GetSymmetricKey();
            JwtHeader header = new JwtHeader(new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));
        }

        /// <summary>
        /// The token a user gets at login: subject "username@tenantId", valid for 30 minutes.
        /// </summary>
        public static string Issue(string username, SOLRAZOUserAuthDetails user)
        {
            return Issue(username + "@" + user.tenantId, VERSION, user, DateTime.UtcNow.AddMinutes(30));
        }
    }
}
