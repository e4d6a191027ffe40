/*
 * Builds the AES lookup tables from a raw key. It computes the S-box and the eleven round keys. It
 * then fills each T2Box so that an input byte maps to its 32-bit share of one output column. Every
 * XOR table is filled with a plain nibble XOR.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// Makes the AES tables of a 16-byte AES-128 key, with no extra encodings: plain XOR tables
    /// and T2Boxes holding the round keys, the S-box and MixColumns.
    /// </summary>
    public static class AESGenerator
    {
        /// <summary>
        /// First row of the MixColumns matrix; each later row is this one rotated right by one.
        /// </summary>
        private static readonly byte[] MIX_COLUMN = { 2, 3, 1, 1 };

        public static AES generate(byte[] key)
        {
            byte[] sbox = SBox();
            byte[] roundKeys = ExpandKey(key, sbox);
            AES aes = new AES();
            for (int r = 0; r < AES.ROUNDS; r++)
            {
                for (int c = 0; c < AES.COLUMNS; c++)
                {
                    for (int i = 0; i < State.ROWS; i++)
                    {
                        int from = AES.shiftedIdx(c, i);
                        int to = State.getCIdx(i, c);
                        for (int x = 0; x < TBox8to32.ROWS; x++)
                        {
                            // Round r adds round key r at the byte's position before ShiftRows,
                            // then applies the S-box.
                            byte s = sbox[x ^ roundKeys[16 * r + from]];
                            // share[j] is s times matrix entry (j, i), which is MIX_COLUMN[(i - j)
                            // mod 4]; for i = 0 and j = 1 that entry is 1.
                            byte[] share = new byte[State.ROWS];
                            // The last round has no MixColumns, so only row i gets a byte: the
                            // S-box output XOR the final round key at the output position.
                            if (r == AES.ROUNDS - 1)
                                share[i] = (byte)(s ^ roundKeys[16 * AES.ROUNDS + to]);
                            else
                                for (int j = 0; j < State.ROWS; j++)
                                    share[j] = Multiply(s, MIX_COLUMN[(i - j + State.ROWS) % State.ROWS]);
                            aes.t2[r][to].setValue(Utils.byte2long(share), x);
                        }
                    }
                    // Each table index packs two 4-bit inputs in its high and low nibble and holds
                    // their XOR; index 0x5A holds 5 XOR 10 = 15.
                    foreach (XORBox box in aes.xor[r][c].getBoxes())
                        foreach (byte[] table in box.getTbl())
                            for (int v = 0; v < table.Length; v++)
                                table[v] = (byte)((v >> 4) ^ (v & 0x0F));
                }
            }
            return aes;
        }

        /// <summary>
        /// Multiplication in AES's GF(2^8).
        /// </summary>
        private static byte Multiply(int a, int b)
        {
            int product = 0;
            for (; b != 0; b >>= 1)
            {
                if ((b & 1) != 0)
                    product ^= a;
                // This doubles a; when bit 7 was set, XOR with 0x11B clears bit 8. For example,
                // Multiply(0x80, 2) gives 0x1B.
                a = (a << 1) ^ ((a & 0x80) != 0 ? 0x11B : 0);
            }
            return (byte)product;
        }

        private static byte[] SBox()
        {
            byte[] sbox = new byte[256];
            for (int x = 0; x < 256; x++)
            {
                int inverse = 0;
                // The inverse is found by brute force. For x = 0 the search is skipped, which
                // leaves inverse 0 and S(0) = 0x63.
                while (x != 0 && Multiply(x, inverse) != 1)
                    inverse++;
                int s = 0x63;
                for (int shift = 0; shift < 5; shift++)
                    s ^= ((inverse << shift) | (inverse >> (8 - shift))) & 0xFF;
                sbox[x] = (byte)s;
            }
            return sbox;
        }

        /// <summary>
        /// The eleven 16-byte round keys of AES-128, one after another.
        /// </summary>
        private static byte[] ExpandKey(byte[] key, byte[] sbox)
        {
            byte[] w = new byte[16 * (AES.ROUNDS + 1)];
            // Only the first 16 key bytes are used; a shorter key makes Array.Copy throw.
            System.Array.Copy(key, w, 16);
            byte rcon = 1;
            for (int i = 16; i < w.Length; i += 4)
            {
                byte[] t = { w[i - 4], w[i - 3], w[i - 2], w[i - 1] };
                // At each 16-byte boundary the previous word is rotated by one byte and S-boxed,
                // and its first byte is XORed with rcon, which doubles each time (1, 2, 4, and so
                // on).
                if (i % 16 == 0)
                {
                    t = new byte[] { (byte)(sbox[t[1]] ^ rcon), sbox[t[2]], sbox[t[3]], sbox[t[0]] };
                    rcon = Multiply(rcon, 2);
                }
                for (int k = 0; k < 4; k++)
                    w[i + k] = (byte)(w[i - 16 + k] ^ t[k]);
            }
            return w;
        }
    }
}
