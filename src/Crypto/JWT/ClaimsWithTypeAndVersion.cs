using LandeRen.Foundation.Common.UserMgnt.DTO;

namespace LandeRen.Foundation.Crypto.JWT
{
    /// <summary>
    /// The claims of a token of one type, read back from its payload: the subject, the expiry
    /// (seconds since the epoch), the details of the user it is for, and its version, which each
    /// token type keeps in a claim of its own.
    /// </summary>
    public abstract class ClaimsWithTypeAndVersion
    {
        public string sub { get; set; }
        public long? exp { get; set; }
        public SOLRAZOUserAuthDetails userAuthDetails { get; set; }

        protected ClaimsWithTypeAndVersion()
        {
        }

        protected ClaimsWithTypeAndVersion(SOLRAZOUserAuthDetails userAuthDetails)
        {
            this.userAuthDetails = userAuthDetails;
        }

        public abstract string GetTokenVersion();

        /// <summary>
        /// The user's details, once the token's signature has been checked.
        /// </summary>
        public SOLRAZOUserAuthDetails getVerifiedUserAuthDetails()
        {
            return userAuthDetails;
        }
    }
}
