/*
 * Combines two 32-bit words nibble by nibble through lookup tables rather than an operator. Eight
 * 256-entry sub-tables each take two 4-bit inputs packed as (a<<4)|b and give a 4-bit result. xor
 * works on longs, and xorA works on 4-byte arrays in place. Tables are installed whole with
 * setXor, or one sub-table at a time with setPartXor once init or setXor has created the outer
 * array.
 */
using System;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class XORBox
    {
        public const int WIDTH = 4;
        public static readonly int BOXES = 8;

        /// <summary>
        /// Path of access: XOR[sub-table][x][y]
        /// </summary>
        protected internal byte[][] xorTable;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XORBox()
        {
            init();
        }


        public XORBox(byte[][] xorTbl, bool copy)
        {
            setXor(xorTbl, copy);
        }

        public virtual long xor(long a, long b)
        {
            return xor(this.xorTable, a, b);
        }

        public static long xor(byte[][] xor, long a, long b)
        {
            long result = 0;
            // Box k takes bits 4k to 4k+3 of a and b. For box 0, nibbles 3 and 5 select entry
            // 0x35, and the result is shifted back by 4k and ORed in, so each entry is used as a
            // 4-bit value.
            for (int box = 0; box < XORBox.BOXES; box++)
                result |= (long)xor[box][(int)(((a >>> box * 4) & 0x0F)<<4 |
                        ((b >>> box * 4) & 0x0F))]
                        << box * 4;
            return result;
        }

        public virtual byte[] xorA(byte[] a, byte[] b)
        {
            return xorA(this.xorTable, a, b);
        }

        public static byte[] xorA(byte[][] xor, byte[] a, byte[] b)
        {
            // Byte box uses sub-table 2*box for the high nibbles and 2*box+1 for the low ones.
            // Sub-table 0 thus covers bits 4-7 of byte 0 here but bits 0-3 in xor(long). a is
            // overwritten and returned; b is left unchanged.
            for (int box = 0; box < XORBox.WIDTH; box++)
                a[box] = (byte)((xor[2*box][((a[box] >>> 4) & 0x0F)<<4 |
                        ((b[box] >>> 4) & 0x0F)]<<4 | 
                        xor[2*box+1][(a[box] & 0x0F)<<4 |
                        (b[box] & 0x0F)]));
            return a;
        }

        public void setXor(byte[][] xorTbl, bool copy)
        {
            // Exactly eight sub-tables are required. With copy, each is taken at 256 entries;
            // without it, the caller's arrays are used directly.
            if (xorTbl.Length != XORBox.BOXES)
                throw new System.ArgumentException("XOR table has to have 8 sub-tables");
            if (copy)
            {
                this.xorTable = new byte[XORBox.BOXES][];
                for (int i = 0; i < XORBox.BOXES; i++)
                    this.xorTable[i] = Arrays.copyOf(xorTbl[i], 256);
            }
            else
                this.xorTable = xorTbl;
        }

        public virtual void setXor(byte[][] xorTbl)
        {
            setXor(xorTbl, true);
        }

        public void setPartXor(byte[] xorTbl, int idx, bool copy)
        {
            // Sub-table idx is not range-checked here; a value outside 0-7 throws from the array
            // access.
            if (xorTbl.Length != 256)
                throw new System.ArgumentException("XOR table has to have 256 rows");
            if (xorTable == null)
                throw new System.NullReferenceException("Internal table is completely null, initialize xor table");
            
            if (copy)
                this.xorTable[idx] = Arrays.copyOf(xorTbl, 256);
            else
                this.xorTable[idx] = xorTbl;
        }

        public virtual void setPartXor(byte[] xorTbl, int idx)
        {
            setPartXor(xorTbl, idx, true);
        }

        public void init()
        {
            // All eight sub-tables start zeroed.
            xorTable = new byte[XORBox.BOXES][];
            for (int i = 0; i < XORBox.BOXES; i++)
                    xorTable[i] = new byte[256];
        }

        public static int getWidth()
        {
            return XORBox.WIDTH;
        }

        public static int getBoxes()
        {
            return XORBox.BOXES;
        }

        public virtual byte[][] getTbl()
        {
            return this.xorTable;
        }

        public override int GetHashCode()
        {
            int hash = 7;
            hash = 53 * hash + Arrays.deepHashCode(this.xorTable);
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            XORBox other = (XORBox)obj;
            if (!Arrays.deepEquals(this.xorTable, other.xorTable))
            {
                return false;
            }
            return true;
        }
    }
}
