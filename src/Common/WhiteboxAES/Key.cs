/*
 * Contract for keys that expose their encoded form as a byte array.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public interface Key
    {
        byte[] getEncoded();
    }
}
