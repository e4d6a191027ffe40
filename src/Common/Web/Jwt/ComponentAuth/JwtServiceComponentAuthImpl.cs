/*
 * Builds a signed service token. Its body comes from the CatPayload, and the iss, aud, jti and iat
 * claims are added to it. The HS256 key is resolved from the token's jti and exp, so each token's
 * key is tied to its own ID and expiry. When encryption is on, the finished compact JWT is
 * encrypted and Base64-encoded, so it loses its dot-separated form.
 */
using LandeRen.Foundation.Common.WhiteboxAES;
using LandeRen.Foundation.Crypto.JWT;
using LandeRen.Foundation.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace LandeRen.Foundation.Common.Web.Jwt.ComponentAuth
{
    /// <summary>
    /// Makes the service tokens of one issuing service: HS256, signed with the key KeyResolver
    /// derives from the token's jti and exp, valid for CONST.JWTLifeTime.Default milliseconds,
    /// and encrypted when the configuration says so.
    /// </summary>
    public class JwtServiceComponentAuthImpl : IJwtGenerator<CatPayload>
    {
        private readonly ServiceType issuer;
        private readonly ComponentAuthConfiguration configuration;
        private readonly KeyResolver keyResolver = KeyResolverFactory.GetInstance(AbstractAuthService.KEY_COMPONENT_ID);

        public JwtServiceComponentAuthImpl(ServiceType issuer, ComponentAuthConfiguration configuration)
        {
            this.issuer = issuer;
            this.configuration = configuration;
        }

        public string generateToken(CatPayload attributes)
        {
            DateTime now = DateTime.UtcNow;
            // The sub and exp values are written into the caller's CatPayload, so the object
            // passed in changes.
            attributes.sub = JWTIdentity.Identity.Global(attributes.Subject).ToString();
            // The lifetime is parsed as milliseconds; a Default of 60000 puts exp one minute past
            // now.
            attributes.exp = now.AddMilliseconds(long.Parse(CONST.JWTLifeTime.Default)).GetTimeInSeconds();
            // Null fields are dropped, and JsonIgnore keeps Subject and Audience out of the body;
            // they appear only as sub and aud.
            JwtPayload payload = JwtPayload.Deserialize(JsonConvert.SerializeObject(attributes, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            payload["iss"] = JWTIdentity.Identity.Global(issuer).ToString();
            payload["aud"] = JWTIdentity.Identity.Global(attributes.Audience).ToString();
            payload["jti"] = Guid.NewGuid().ToString();
            payload["iat"] = now.GetTimeInSeconds();

            // jti is set just above so that it can be read here. A verifier has to pass these same
            // jti and exp strings to get the same key.
            List<Claim> keyClaims = new List<Claim> { new Claim("jti", (string)payload["jti"]), new Claim("exp", attributes.exp.ToString()) };
            byte[] key = keyResolver.ResolveSigningKey(keyClaims).GetSymmetricKey();
            JwtHeader header = new JwtHeader(new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256));
            string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));

            if (configuration.EncryptToken)
            {
                token = Convert.ToBase64String(configuration.EncryptFilter.encrypt(Encoding.UTF8.GetBytes(token)));
            }
            return token;
        }
    }
}
