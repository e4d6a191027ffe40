using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Web;
using System;

namespace LandeRen.Foundation.Crypto.JWT
{
    /// <summary>
    /// What a valid token says: who issued it, for which user, its claims and when it expires.
    /// </summary>
    public class TokenDetails
    {
        public ServiceType Issuer { get; }
        public SOLRAZOUserAuthDetails UserAuthDetails { get; }
        public ClaimsWithTypeAndVersion Claims { get; }
        public DateTime Expiration { get; }

        public TokenDetails(ServiceType issuer, SOLRAZOUserAuthDetails userAuthDetails, ClaimsWithTypeAndVersion claims, DateTime expiration)
        {
            Issuer = issuer;
            UserAuthDetails = userAuthDetails;
            Claims = claims;
            Expiration = expiration;
        }
    }
}
