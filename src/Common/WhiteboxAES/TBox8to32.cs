/*
 * Holds a 256-entry lookup table that maps one input byte to a 32-bit word kept in a long. Entries
 * are set one by one with setValue or replaced whole with setTbl, and lookup reads them. copy and
 * the static copy hand the table to setTbl with copy set.
 */
using System;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class TBox8to32 : Copyable
    {
        public const int IWIDTH = 1;
        public const int OWIDTH = 4;

        public static readonly int ROWS = 256;

        /// <summary>
        /// Path of access: Tbox[input][output]
        /// </summary>
        protected internal long[] tbl;


        /// <summary>
        /// Default constructor
        /// </summary>
        public TBox8to32()
        {
            init();
        }
        public TBox8to32(long[] tbl, bool copy)
        {
            // Goes through setTbl, so a table that is not 256 long throws here.
            setTbl(tbl, copy);
        }
        public virtual long lookup(byte b)
        {
            // This overload maps the byte through AES.posIdx; the static one indexes with the byte
            // directly.
            return tbl[AES.posIdx(b)];
        }
        public static long lookup(long[] tbl, byte b)
        {
            return tbl[b];
        }
        public virtual long[] getTbl()
        {
            return this.tbl;
        }
        public void setTbl(long[] tbl, bool copy)
        {
            if (tbl.Length != TBox8to32.ROWS)
                throw new System.ArgumentException("Table has to have exactly " + TBox8to32.ROWS + " rows");
            // Without copy, the caller's array becomes the table, and edits on either side show in
            // both.
            if (copy)
                this.tbl = Arrays.copyOf(tbl, TBox8to32.ROWS);
            else
                this.tbl = tbl;
        }

        /// <summary>
        /// Copy is deep.
        /// </summary>
        public static void copy(TBox8to32 src, TBox8to32 dst)
        {
            // dst's previous table is replaced.
            dst.setTbl(src.getTbl(), true);
        }
        public void init()
        {
            tbl = TBox8to32.initNew();
        }
        public static long[] initNew()
        {
            return new long[TBox8to32.ROWS];
        }

        /// <summary>
        /// Returns a deep copy.
        /// </summary>
        public virtual Copyable copy()
        {
            return new TBox8to32(getTbl(), true);
        }

        public virtual void setValue(long x, int idx)
        {
            // idx must be 0-255; only the array bounds check it.
            this.tbl[idx] = x;
        }

        public override int GetHashCode()
        {
            int hash = 3;
            hash = 97 * hash + Arrays.GetHashCode(this.tbl);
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
            TBox8to32 other = (TBox8to32)obj;
            if (!Arrays.Equals(this.tbl, other.tbl))
            {
                return false;
            }
            return true;
        }

    }
}
