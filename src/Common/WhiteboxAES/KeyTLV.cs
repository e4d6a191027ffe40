/*
 * Wraps raw key bytes as a Key that reports algorithm "AES" and format "TLV". getEncoded returns
 * the stored array itself.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    internal class KeyTLV : Key
    {
        private const long serialVersionUID = -5364196284409783614L;
        private readonly byte[] keyValue;

        public KeyTLV(byte[] keyValue)
        {
            // The caller's array is kept as is, not copied.
            this.keyValue = keyValue;
        }

        public virtual string getAlgorithm()
        {
            return "AES";
        }

        public virtual string getFormat()
        {
            return "TLV";
        }

        public byte[] getEncoded()
        {
            return keyValue;
        }
    }
}
