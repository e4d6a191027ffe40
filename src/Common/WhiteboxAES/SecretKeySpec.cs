/*
 * Wraps raw key bytes as a Key; getEncoded returns the very array the constructor received.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    internal class SecretKeySpec : Key
    {
        private readonly byte[] keyValue;

        public SecretKeySpec(byte[] keyValue)
        {
            this.keyValue = keyValue;
        }

        public byte[] getEncoded()
        {
            return keyValue;
        }
    }
}
