using LandeRen.Foundation.Common;
using LandeRen.Foundation.Web;

namespace LandeRen.Foundation.Crypto.JWT
{
    /// <summary>
    /// Who issues a token, is its subject or is its audience, as written in the token's claims.
    /// Identities with the same text are equal.
    /// </summary>
    public abstract class JWTIdentity
    {
        public override bool Equals(object obj)
        {
            return obj is JWTIdentity other && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// A service of a tenant, written "appName:serviceId:tenantId".
        /// </summary>
        public class Identity : JWTIdentity
        {
            private readonly ServiceId serviceId;
            private readonly ServiceType serviceType;
            private readonly TenantId tenantId;

            public Identity(ServiceId serviceId, ServiceType serviceType, TenantId tenantId)
            {
                this.serviceId = serviceId;
                this.serviceType = serviceType;
                this.tenantId = tenantId;
            }

            /// <summary>
            /// The service of this type shared by all tenants.
            /// </summary>
            public static Identity Global(ServiceType serviceType)
            {
                return new Identity(new ServiceId(serviceType.AppName), serviceType, TenantId.GLOBAL);
            }

            public override string ToString()
            {
                return serviceType.AppName + ":" + serviceId + ":" + tenantId;
            }
        }
    }
}
