/*
 * Exception type that carries only a message, with no extra state.
 */
namespace LandeRen.Foundation.Common.UserMgnt.Exception
{
    public class BadCredentialsException : System.Exception
    {
        public BadCredentialsException(string message) : base(message) { }
    }
}
