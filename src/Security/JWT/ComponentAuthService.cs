/*
 * Validates service tokens through two lazily built singletons chosen by GetInstance.
 * ValidateToken hands the token to the base Validate with CatPayload as the claims type and
 * CatPayload.VERSION as the only accepted version. Without verifyAttributes, knownServices stays
 * null and the base check skips a null set, so issuer, subject and audience go unchecked;
 * signature, expiry and version are still checked.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using LandeRen.Foundation.Crypto.JWT;
using LandeRen.Foundation.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LandeRen.Foundation.Security.JWT
{
    /// <summary>
    /// Checks the service tokens that JwtServiceComponentAuthImpl makes. With verifyAttributes,
    /// their issuer, subject and audience must each be a known service type's global service;
    /// without, any will do.
    /// </summary>
    public class ComponentAuthService : AbstractAuthService
    {
        /// <summary>
        /// Lazy builds each instance once, on the first GetInstance call, so the property loading
        /// and crypto setup in the base constructor run at most once per mode.
        /// </summary>
        private static readonly Lazy<ComponentAuthService> INSTANCE = new Lazy<ComponentAuthService>(() => new ComponentAuthService(false));
        private static readonly Lazy<ComponentAuthService> INSTANCE_VERIFYING_ATTRIBUTES = new Lazy<ComponentAuthService>(() => new ComponentAuthService(true));

        private readonly HashSet<JWTIdentity> knownServices;

        private ComponentAuthService(bool verifyAttributes) : base(null, null, null)
        {
            if (verifyAttributes)
            {
                // Forces ServiceType's static initialization to run before knownTypes is read
                // below.
                RuntimeHelpers.RunClassConstructor(typeof(ServiceType).TypeHandle);
                knownServices = new HashSet<JWTIdentity>(ServiceType.knownTypes.OfType<ServiceType>().Select(JWTIdentity.Identity.Global));
            }
        }

        public static ComponentAuthService GetInstance(bool verifyAttributes)
        {
            return verifyAttributes ? INSTANCE_VERIFYING_ATTRIBUTES.Value : INSTANCE.Value;
        }

        protected override HashSet<JWTIdentity> AuthorizedIssuers => knownServices;

        protected override HashSet<JWTIdentity> AuthorizedSubjects => knownServices;

        protected override HashSet<JWTIdentity> AuthorizedAudiences => knownServices;

        protected override List<string> SupportedTokenVersions => new List<string> { CatPayload.VERSION };

        public CatPayload ValidateToken(string token)
        {
            return Validate<CatPayload>(token);
        }
    }
}
