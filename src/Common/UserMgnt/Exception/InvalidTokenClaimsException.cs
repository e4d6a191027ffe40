/*
 * Exception type holding just a message and adding nothing else.
 */
namespace LandeRen.Foundation.Common.UserMgnt.Exception
{
    public class InvalidTokenClaimsException : System.Exception
    {
        public InvalidTokenClaimsException(string message) : base(message) { }
    }
}
