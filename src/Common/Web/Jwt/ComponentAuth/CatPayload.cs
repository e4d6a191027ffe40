using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Crypto.JWT;
using LandeRen.Foundation.Web;
using Newtonsoft.Json;

namespace LandeRen.Foundation.Common.Web.Jwt.ComponentAuth
{
    /// <summary>
    /// The claims of a service (component) token: for which service (subject), to which service
    /// (audience), on behalf of which user, if any.
    /// </summary>
    public class CatPayload : ClaimsWithTypeAndVersion
    {
        public const string VERSION = "3f0c2a4e-6b1d-4c8e-9a57-1e2d3c4b5a69";

        [JsonIgnore]
        public ServiceType Subject { get; }

        [JsonIgnore]
        public ServiceType Audience { get; }

        public string ComponentAuthTokenVersionID { get; set; }

        public CatPayload()
        {
        }

        public CatPayload(ServiceType subject, ServiceType audience, SOLRAZOUserAuthDetails solrazoUserAuthDetails) : base(solrazoUserAuthDetails)
        {
            Subject = subject;
            Audience = audience;
            ComponentAuthTokenVersionID = VERSION;
        }

        public override string GetTokenVersion()
        {
            return ComponentAuthTokenVersionID;
        }
    }
}
