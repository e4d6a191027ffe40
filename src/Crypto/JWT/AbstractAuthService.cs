using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Common.WhiteboxAES;
using LandeRen.Foundation.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LandeRen.Foundation.Crypto.JWT
{
    /// <summary>
    /// Checks tokens of one type: HS256, signed with the key KeyResolver derives from the token's
    /// jti and exp, not expired beyond Context.MaxClockScew seconds, from an authorized issuer to
    /// an authorized subject and audience (a null set allows any), of a supported version. An
    /// encrypted token (the Base64 of the encrypted JWT, which has no dots) is decrypted first,
    /// with this deployment's ID.
    /// </summary>
    public abstract class AbstractAuthService
    {
        public const string KEY_COMPONENT_ID = "LandeRen";

        public class AuthContext
        {
            public int MaxClockScew { get; set; } = 60;
        }

        public AuthContext Context { get; } = new AuthContext();

        private readonly ComponentAuthConfiguration configuration;
        private readonly KeyResolver keyResolver = KeyResolverFactory.GetInstance(KEY_COMPONENT_ID);

        /// <summary>
        /// serviceType and serviceId name the validating service. A null loader is a new
        /// PropertyLoader; the deployment ID source is registered on it.
        /// </summary>
        protected AbstractAuthService(ServiceType serviceType, ServiceId serviceId, PropertyLoader propertyLoader)
        {
            propertyLoader = propertyLoader ?? new PropertyLoader();
            propertyLoader.RegisterPropertySource(CommonAuthConfiguration.BuildDeploymentIDPropertySource(propertyLoader, DataPath.ROOT_INSTANCE));
            CryptoManagerPBE cryptoManager = new CryptoManagerPBE();
            cryptoManager.init();
            configuration = new ComponentAuthConfiguration(propertyLoader, cryptoManager);
        }

        protected abstract HashSet<JWTIdentity> AuthorizedIssuers { get; }

        protected abstract HashSet<JWTIdentity> AuthorizedSubjects { get; }

        protected abstract HashSet<JWTIdentity> AuthorizedAudiences { get; }

        protected abstract List<string> SupportedTokenVersions { get; }

        protected T Validate<T>(string token) where T : ClaimsWithTypeAndVersion
        {
            if (!token.Contains("."))
            {
                token = Encoding.UTF8.GetString(configuration.DecryptFilter.decrypt(Convert.FromBase64String(token)));
            }
            JwtSecurityToken jwt = new JwtSecurityToken(token);
            byte[] key = keyResolver.ResolveSigningKey(jwt.Header, jwt.Claims.ToList()).GetSymmetricKey();
            byte[] signature = new HMACSHA256(key).ComputeHash(Encoding.ASCII.GetBytes(jwt.RawHeader + "." + jwt.RawPayload));
            if (Base64UrlEncoder.Encode(signature) != jwt.RawSignature)
            {
                throw new SecurityTokenInvalidSignatureException("The token's signature is not valid.");
            }
            if (jwt.ValidTo.AddSeconds(Context.MaxClockScew) < DateTime.UtcNow)
            {
                throw new SecurityTokenExpiredException("The token has expired.");
            }
            CheckAuthorized(AuthorizedIssuers, jwt.Issuer, "issuer");
            CheckAuthorized(AuthorizedSubjects, jwt.Subject, "subject");
            CheckAuthorized(AuthorizedAudiences, jwt.Audiences.FirstOrDefault(), "audience");

            T claims = JsonConvert.DeserializeObject<T>(jwt.Payload.SerializeToJson());
            if (!SupportedTokenVersions.Contains(claims.GetTokenVersion()))
            {
                throw new InvalidTokenClaimsException("The token's version is not supported.");
            }
            return claims;
        }

        private static void CheckAuthorized(HashSet<JWTIdentity> authorized, string identity, string claim)
        {
            if (authorized != null && !authorized.Any(i => i.ToString() == identity))
            {
                throw new InvalidTokenClaimsException("The token's " + claim + " is not authorized.");
            }
        }
    }
}
