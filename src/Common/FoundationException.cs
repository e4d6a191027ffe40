/*
 * Exception type that carries a message and no other state.
 */
namespace LandeRen.Foundation.Common
{
    public class FoundationException : System.Exception
    {
        public FoundationException(string message) : base(message) { }
    }
}
