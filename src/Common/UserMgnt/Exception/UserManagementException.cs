/*
 * Exception type carrying only its message, with no added members.
 */
namespace LandeRen.Foundation.Common.UserMgnt.Exception
{
    public class UserManagementException : System.Exception
    {
        public UserManagementException(string message) : base(message) { }
    }
}
