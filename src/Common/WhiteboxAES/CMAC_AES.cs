using System;
using System.Security.Cryptography;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// Computes a CMAC tag with the supplied CipherAES. Up to two blocks (BUFFER_SIZE 32) are held
    /// back in buffer, so doFinal can still choose the subkey and padding for the last block.
    /// </summary>
    internal class CMAC_AES
    {
        private static readonly int BUFFER_SIZE = 32;
        private const int BLOCK_SIZE = 16; // AES


        private byte[] K1;
        private byte[] K2;
        private CipherAES aesCipher;
        private int signatureLen;

        private byte[] blockBuffer;
        private byte[] buffer;
        private int bufferLen;

        public CMAC_AES() : this(null, BLOCK_SIZE)
        {
        }

        public CMAC_AES(CipherAES aesCipher) : this(aesCipher, BLOCK_SIZE)
        {
        }

        public CMAC_AES(int length) : this(null, length)
        {
        }

        /// <summary>
        /// length is how many leading bytes of the final cipher output doFinal returns. The default
        /// is a full 16-byte block.
        /// </summary>
        public CMAC_AES(CipherAES aesCipher, int length)
        {
            this.signatureLen = length;

            buffer = new byte[BUFFER_SIZE];
            blockBuffer = new byte[BLOCK_SIZE];
            K1 = new byte[BLOCK_SIZE];
            K2 = new byte[BLOCK_SIZE];

            this.aesCipher = aesCipher == null ? new CipherAES() : aesCipher;
        }

        /// <summary>
        /// This rekeys the cipher, so a cipher shared with other code loses its earlier key here. L
        /// is the encryption of the zero block B; K1 is L doubled by subKey, and K2 is K1 doubled.
        /// </summary>
        public void init(Key key)
        {
            byte[] B = new byte[BLOCK_SIZE];
            aesCipher.init(CipherAES.ENCRYPT_MODE, key);
            byte[] L = new byte[BLOCK_SIZE];
            aesCipher.doFinal(B, L);

            B = L;
            L = new byte[BLOCK_SIZE];
            subKey(B, L);
            K1 = L;

            L = new byte[BLOCK_SIZE];
            subKey(K1, L);
            K2 = L;

            // Any bytes buffered from an earlier message are dropped.
            bufferLen = 0;
        }

        /// <summary>
        /// The last 1 to 32 bytes of input are always held in buffer for doFinal. Example: starting
        /// empty with 40 bytes, one 16-byte block goes to the cipher and 24 bytes are buffered.
        /// </summary>
        public void update(byte[] @in)
        {
            int idx = 0;

            // fill up the buffer if it will fit there
            if (@in.Length <= BUFFER_SIZE - bufferLen)
            {
                // data will fit inside buffer
                Array.Copy(@in, 0, buffer, bufferLen, @in.Length);
                bufferLen += @in.Length;
                return;
            }

            // process the remainder of buffer first
            if (bufferLen > 0)
            {
                Array.Copy(@in, 0, buffer, bufferLen, BUFFER_SIZE - bufferLen);
                // use cipher to encrypt block-by-block
                aesCipher.update(buffer, null);
                idx += BUFFER_SIZE - bufferLen;
                bufferLen = 0;
            }

            // process full-sized block at a time
            while (@in.Length - idx > BUFFER_SIZE)
            {
                Array.Copy(@in, idx, blockBuffer, 0, BLOCK_SIZE);
                aesCipher.update(blockBuffer, null);
                idx += BLOCK_SIZE;
            }

            // then stuff the remainder into buffer
            if (idx < @in.Length)
            {
                bufferLen = @in.Length - idx;
                Array.Copy(@in, idx, buffer, 0, bufferLen);
            }
        }

        public byte[] doFinal()
        {
            byte[] K = K1;

            // a partial (or empty) last block is padded and uses the second key. Example: with
            // bufferLen 20, byte 20 becomes 0x80 and bytes 21 to 31 become zero.
            if (bufferLen % BLOCK_SIZE != 0 || bufferLen == 0)
            {
                buffer[bufferLen] = 0x80;
                for (var idx = bufferLen + 1; idx < BUFFER_SIZE; ++idx)
                {
                    buffer[idx] = 0x00;
                }
                K = K2;
            }

            // the first block is a full one if bufferLen falls into the second block
            if (bufferLen > BLOCK_SIZE)
            {
                // move it to the first block
                Array.Copy(buffer, 0, blockBuffer, 0, BLOCK_SIZE);
                aesCipher.update(blockBuffer, null);

                // now get the actual second block (in the first block position)
                Array.Copy(buffer, BLOCK_SIZE, buffer, 0, BLOCK_SIZE);
            }

            for (var idx = 0; idx < BLOCK_SIZE; ++idx)
            {
                buffer[idx] ^= K[idx];
            }

            // move the final block before doing final encryption
            Array.Copy(buffer, 0, blockBuffer, 0, BLOCK_SIZE);
            aesCipher.update(blockBuffer, null); // note: out can be null here since doFinal() is next
            byte[] finalResult = aesCipher.doFinal();

            // bufferLen is cleared, so the next update starts a new message.
            bufferLen = 0;
            byte[] result = new byte[this.signatureLen];
            Array.Copy(finalResult, 0, result, 0, signatureLen);

            return result;
        }

        public byte[] doFinal(byte[] data)
        {
            this.update(data);
            return this.doFinal();
        }

        /// <summary>
        /// Shifts the 16-byte block left by one bit, carrying from each byte into the one before
        /// it. If the top bit fell out, 0x87 is XORed into the last byte. Example: 80 00 .. 00
        /// gives 00 .. 00 87.
        /// </summary>
        private static void subKey(byte[] @in, byte[] @out)
        {
            byte overflow = 0;
            int i = BLOCK_SIZE;
            while ((--i) >= 0)
            {
                byte next = @in[i];
                @out[i] = (byte)((next << 1) | overflow);
                overflow = (byte)((next >>> 7) & 0x01);
            }
            @out[BLOCK_SIZE - 1] ^= (overflow != 0) ? (byte)0x87 : (byte)0x00;
        }
    }
}
