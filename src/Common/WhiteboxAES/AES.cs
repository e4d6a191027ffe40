using System;
using System.IO;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// Whitebox AES-128 encryption of one 16-byte block through lookup tables only. Per round and
    /// output byte, a T2Box maps one input byte, taken after ShiftRows, to its 32-bit share of the
    /// output column (key addition, S-box and MixColumns in one table; in the last round S-box and
    /// both last round keys); an XORCascade adds the four shares of a column. Blocks are in
    /// FIPS-197 order, column by column. The tables come from AESGenerator or from getEncoded.
    /// </summary>
    public class AES
    {
        public const int ROUNDS = 10;
        public const int COLUMNS = 4;

        internal readonly T2Box[][] t2 = RectangularArrays.ReturnRectangularT2BoxArray(ROUNDS, State.BYTES);
        internal readonly XORCascade[][] xor = RectangularArrays.ReturnRectangularXORCascadeArray(ROUNDS, COLUMNS);

        internal AES()
        {
            for (int r = 0; r < ROUNDS; r++)
            {
                for (int i = 0; i < State.BYTES; i++)
                    t2[r][i] = new T2Box();
                for (int c = 0; c < COLUMNS; c++)
                    xor[r][c] = new XORCascade(State.ROWS);
            }
        }

        public static int posIdx(byte b)
        {
            return b & 0xFF;
        }

        /// <summary>
        /// Row i of output column c comes from input (i, (c + i) % 4): ShiftRows.
        /// </summary>
        public static int shiftedIdx(int c, int i)
        {
            return State.getCIdx(i, (c + i) % COLUMNS);
        }

        public byte[] encrypt(byte[] block)
        {
            State state = new State(block, true);
            long[] shares = new long[State.ROWS];
            for (int r = 0; r < ROUNDS; r++)
            {
                State next = new State();
                for (int c = 0; c < COLUMNS; c++)
                {
                    for (int i = 0; i < State.ROWS; i++)
                        shares[i] = t2[r][State.getCIdx(i, c)].lookup(state.get(shiftedIdx(c, i)));
                    byte[] column = new W32b(xor[r][c].xor(shares)).get();
                    for (int i = 0; i < State.ROWS; i++)
                        next.setC(column[i], i, c);
                }
                state = next;
            }
            return state.getState();
        }

        /// <summary>
        /// The tables as TLV: a SEQUENCE of two OCTET STRINGs, the T2Box entries (4 bytes each,
        /// little-endian) and the XORBox sub-tables, in round, box and entry order.
        /// </summary>
        public byte[] getEncoded()
        {
            MemoryStream t2Bytes = new MemoryStream();
            MemoryStream xorBytes = new MemoryStream();
            for (int r = 0; r < ROUNDS; r++)
            {
                foreach (T2Box box in t2[r])
                    foreach (long entry in box.getTbl())
                        t2Bytes.Write(BitConverter.GetBytes((uint)entry), 0, 4);
                foreach (XORCascade cascade in xor[r])
                    foreach (XORBox box in cascade.getBoxes())
                        foreach (byte[] table in box.getTbl())
                            xorBytes.Write(table, 0, table.Length);
            }
            TLV tlv = new TLV(TLV.Tag.SEQUENCE);
            tlv.append(TLV.Tag.OCTET_STRING, t2Bytes.ToArray());
            tlv.append(TLV.Tag.OCTET_STRING, xorBytes.ToArray());
            return tlv.getTLV();
        }

        public static AES fromEncoded(byte[] encoded)
        {
            TLV tlv = new TLV(encoded);
            byte[] t2Bytes = tlv.index(0).getValue();
            byte[] xorBytes = tlv.index(1).getValue();
            AES aes = new AES();
            int t2Pos = 0, xorPos = 0;
            for (int r = 0; r < ROUNDS; r++)
            {
                foreach (T2Box box in aes.t2[r])
                    for (int x = 0; x < TBox8to32.ROWS; x++, t2Pos += 4)
                        box.setValue(BitConverter.ToUInt32(t2Bytes, t2Pos), x);
                foreach (XORCascade cascade in aes.xor[r])
                    foreach (XORBox box in cascade.getBoxes())
                        foreach (byte[] table in box.getTbl())
                        {
                            Array.Copy(xorBytes, xorPos, table, 0, table.Length);
                            xorPos += table.Length;
                        }
            }
            return aes;
        }
    }
}
