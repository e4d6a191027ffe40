/*
 * Groups string constants used as audit verb identifiers, which callers reach through the nested
 * SupportedVerbs class instead of writing literal strings.
 */
namespace LandeRen.Foundation.Audit
{
    public class Constants
    {
        /// <summary>
        /// Each value is the constant's name followed by "Verb", except Accessed, whose value is
        /// "ResourceAccessedVerb". These are compile-time constants, so changing a value requires
        /// recompiling every assembly that uses it.
        /// </summary>
        public static class SupportedVerbs
        {
            public const string Accessed = "ResourceAccessedVerb";
            public const string Search = "SearchVerb";
            public const string Export = "ExportVerb";
            public const string Update = "UpdateVerb";
            public const string Link = "LinkVerb";
            public const string Reset = "ResetVerb";
            public const string Create = "CreateVerb";
            public const string Import = "ImportVerb";
            public const string Delete = "DeleteVerb";
            public const string Move = "MoveVerb";
            public const string Duplicate = "DuplicateVerb";
            public const string Unlink = "UnlinkVerb";
            public const string Verify = "VerifyVerb";
            public const string Process = "ProcessVerb";
            public const string Authenticate = "AuthenticateVerb";
            public const string Authorize = "AuthorizeVerb";
            public const string Startup = "StartupVerb";
            public const string Shutdown = "ShutdownVerb";
            public const string Connect = "ConnectVerb";
            public const string Disconnect = "DisconnectVerb";
            public const string Checkout = "CheckoutVerb";
            public const string Checkin = "CheckinVerb";
        }
    }
}
