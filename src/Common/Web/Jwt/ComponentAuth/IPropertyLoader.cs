/*
 * Reads a named property, giving defaultValue when it has none; PropertyLoader implements this.
 */
namespace LandeRen.Foundation.Common.Web.Jwt.ComponentAuth
{
    public interface IPropertyLoader
    {
        string getProperty(string name, string defaultValue);
    }
}
