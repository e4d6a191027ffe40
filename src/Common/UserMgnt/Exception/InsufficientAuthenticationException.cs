/*
 * Message-only exception type with no fields or behaviour of its own.
 */
namespace LandeRen.Foundation.Common.UserMgnt.Exception
{
    public class InsufficientAuthenticationException : System.Exception
    {
        public InsufficientAuthenticationException(string message) : base(message) { }
    }
}
