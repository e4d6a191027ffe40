/*
 * Issues component tokens through JwtServiceComponentAuthImpl with SettingsTests.Configuration and
 * user tokens through UserTokens. ComponentAuthService and UATValidationService must accept good
 * tokens and refuse altered, expired, wrongly keyed or mismatched ones. The last test checks that
 * JwtValidationEndpointBehavior adds a CORS header to a WCF reply without dropping headers already
 * there.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.Jwt;
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto.JWT;
using LandeRen.Foundation.Security.JWT;
using LandeRen.Foundation.StandIn;
using LandeRen.Foundation.Web;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Text;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    public class TokenTests
    {
        /// <summary>
        /// The loader every test hands UATValidationService, which keeps the first it is given.
        /// </summary>
        internal static readonly PropertyLoader UatLoader = new PropertyLoader();

        /// <summary>
        /// The tenantId carried in every token issued here, which each accepted token must give
        /// back.
        /// </summary>
        private static readonly SOLRAZOUserAuthDetails user = new SOLRAZOUserAuthDetails { tenantId = "tenant1" };

        private static string ServiceToken(string encrypt)
        {
            // encrypt is null for a plain token or "True" for one encrypted for "test-deployment".
            JwtServiceComponentAuthImpl generator = new JwtServiceComponentAuthImpl(ServiceType.CONFIG_SERVICE, SettingsTests.Configuration("test-deployment", encrypt));
            return generator.generateToken(new CatPayload(ServiceType.CONFIG_SERVICE, ServiceType.USER_MANAGEMENT_SERVICE, user));
        }

        [Fact]
        public void ServiceTokensAreAcceptedPlainAndEncrypted()
        {
            string plain = ServiceToken(null);
            string encrypted = ServiceToken("True");
            // A plain JWT is three dot-separated parts, so an encrypted token with no dot shows
            // the JWT is not exposed.
            Assert.DoesNotContain(".", encrypted);
            foreach (string token in new[] { plain, encrypted })
            {
                // Plain and encrypted tokens go through the same ValidateToken call, with no hint
                // of which kind each is.
                CatPayload claims = ComponentAuthService.GetInstance(true).ValidateToken(token);
                Assert.Equal("tenant1", claims.getVerifiedUserAuthDetails().tenantId);
                Assert.Equal("cfg:cfg:GLOBAL", claims.sub);
            }
        }

        [Fact]
        public void ServiceTokensThatAreAlteredExpiredOrSignedWithAnotherKeyAreRefused()
        {
            ComponentAuthService service = ComponentAuthService.GetInstance(true);
            string token = ServiceToken(null);
            // The character picked is the fifth one after the last dot, inside the signature
            // rather than at its end, where a one-bit change can fall into unused bits. Writing
            // 'B' over 'A' and 'A' over anything else always changes it.
            int at = token.LastIndexOf('.') + 5;
            string altered = token.Substring(0, at) + (token[at] == 'A' ? 'B' : 'A') + token.Substring(at + 1);
            Assert.Throws<SecurityTokenInvalidSignatureException>(() => service.ValidateToken(altered));

            string signed = token.Substring(0, token.LastIndexOf('.'));
            // The header and payload are signed again with a key of the test's own, so only the
            // key differs from a valid token.
            string otherSignature = Base64UrlEncoder.Encode(new HMACSHA256(new byte[16]).ComputeHash(Encoding.ASCII.GetBytes(signed)));
            Assert.Throws<SecurityTokenInvalidSignatureException>(() => service.ValidateToken(signed + "." + otherSignature));

            // The same CONFIG_SERVICE global identity serves as issuer, subject and audience, so
            // expiry is the only claim that should fail.
            string cfg = JWTIdentity.Identity.Global(ServiceType.CONFIG_SERVICE).ToString();
            string expired = UserTokens.Sign(new JwtPayload
            {
                ["iss"] = cfg, ["sub"] = cfg, ["aud"] = cfg, ["jti"] = "1",
                ["exp"] = DateTime.UtcNow.AddMinutes(-5).GetTimeInSeconds(),
                ["ComponentAuthTokenVersionID"] = CatPayload.VERSION,
            });
            Assert.Throws<SecurityTokenExpiredException>(() => service.ValidateToken(expired));
        }

        [Fact]
        public void UserTokensAreCheckedForTenantVersionUserAndExpiry()
        {
            UATValidationService service = UATValidationService.GetInstance(UatLoader);
            DateTime expires = DateTime.UtcNow.AddMinutes(10);
            // UATValidationService takes the token with the "Bearer " prefix.
            TokenDetails details = service.ValidateToken("Bearer " + UserTokens.Issue("alice@tenant1", UserTokens.VERSION, user, expires));
            Assert.Equal("tenant1", details.UserAuthDetails.tenantId);
            // JWT expiry is whole seconds, so both sides are compared in seconds.
            Assert.Equal(expires.GetTimeInSeconds(), details.Expiration.GetTimeInSeconds());

            // Each of these changes one thing from the accepted token: the tenant in the subject,
            // the version, and missing user details. Each must give InvalidTokenClaimsException.
            Assert.Throws<InvalidTokenClaimsException>(() => service.ValidateToken(UserTokens.Issue("alice@tenant2", UserTokens.VERSION, user, expires)));
            Assert.Throws<InvalidTokenClaimsException>(() => service.ValidateToken(UserTokens.Issue("alice@tenant1", "another version", user, expires)));
            Assert.Throws<InvalidTokenClaimsException>(() => service.ValidateToken(UserTokens.Issue("alice@tenant1", UserTokens.VERSION, null, expires)));

            string expired = UserTokens.Issue("alice@tenant1", UserTokens.VERSION, user, DateTime.UtcNow.AddMinutes(-10));
            Assert.Throws<SecurityTokenExpiredException>(() => service.ValidateToken(expired));
            // The expiration-ignoring instance accepts the same expired token and still reads its
            // tenant.
            Assert.Equal("tenant1", UATValidationService.GetInstanceIgnoringExpiration().ValidateToken(expired).UserAuthDetails.tenantId);

            // A loader other than UatLoader is expected to be refused with FoundationException.
            Assert.Throws<FoundationException>(() => UATValidationService.GetInstance(new PropertyLoader()));
        }

        [Fact]
        public void RepliesGetTheCorsHeaderAndKeepTheirHeaders()
        {
            Message reply = Message.CreateMessage(MessageVersion.None, "reply");
            HttpResponseMessageProperty property = new HttpResponseMessageProperty();
            property.Headers["X-Kept"] = "yes";
            reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            // The correlation state is null because it is not set up by any receive step here.
            new JwtValidationEndpointBehavior().BeforeSendReply(ref reply, null);
            HttpResponseMessageProperty sent = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
            Assert.Equal("*", sent.Headers["Access-Control-Allow-Origin"]);
            // The existing header has to survive alongside the added Access-Control-Allow-Origin.
            Assert.Equal("yes", sent.Headers["X-Kept"]);
        }
    }
}
