/*
 * Generic contract that turns an attributes object of type T into a token string.
 */
namespace LandeRen.Foundation.Common.Web.Jwt
{
    public interface IJwtGenerator<T>
    {
        string generateToken(T attributes);
    }
}
