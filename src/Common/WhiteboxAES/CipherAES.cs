using System;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// AES-128 in CBC mode from a zero IV, through the whitebox tables. update chains whole
    /// blocks; doFinal() gives the last cipher block; each doFinal ends the message, so the next
    /// block starts from the zero IV again. A KeyTLV key holds TLV-encoded tables; any other key
    /// is a raw 16-byte AES key whose tables are made here.
    /// </summary>
    internal class CipherAES
    {
        public const int ENCRYPT_MODE = 1;

        private AES aes;
        private byte[] chain = new byte[State.BYTES];

        public void init(int mode, Key key)
        {
            aes = key is KeyTLV ? AES.fromEncoded(key.getEncoded()) : AESGenerator.generate(key.getEncoded());
            chain = new byte[State.BYTES];
        }

        /// <summary>
        /// Encrypts the whole blocks of input into output, which may be input itself, or null.
        /// </summary>
        public void update(byte[] input, byte[] output)
        {
            for (int i = 0; i + State.BYTES <= input.Length; i += State.BYTES)
            {
                byte[] block = new byte[State.BYTES];
                for (int k = 0; k < State.BYTES; k++)
                    block[k] = (byte)(input[i + k] ^ chain[k]);
                chain = aes.encrypt(block);
                if (output != null)
                    Array.Copy(chain, 0, output, i, State.BYTES);
            }
        }

        public void doFinal(byte[] input, byte[] output)
        {
            update(input, output);
            chain = new byte[State.BYTES];
        }

        public byte[] doFinal()
        {
            byte[] last = chain;
            chain = new byte[State.BYTES];
            return last;
        }
    }
}
