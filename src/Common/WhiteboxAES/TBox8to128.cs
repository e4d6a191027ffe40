/*
 * Holds a 256-row lookup table that maps one input byte to a 16-byte State. Rows are filled one at
 * a time with setValue, which writes into the existing row object, or replaced all at once with
 * setTbl. Lookups either return the stored row or fill a caller's State from it, and equality and
 * hashing go over every row.
 */
using System;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class TBox8to128
    {
        public const int IWIDTH = 1;
        public const int OWIDTH = 16;
        public static readonly int ROWS = 256;

        /// <summary>
        /// Path of access: Tbox[input][output].get(i,j)
        /// </summary>
        protected internal State[] tbl;


        /// <summary>
        /// Default constructor
        /// </summary>
        public TBox8to128()
        {
            init();
        }
        public virtual State lookup(byte b)
        {
            // This overload maps the byte through AES.posIdx. The others index directly, which is
            // in range because a C# byte is 0-255.
            return tbl[AES.posIdx(b)];
        }
        public virtual void lookup(State dst, byte b)
        {
            // dst must be mutable, because setState throws on an immutable State.
            dst.setState(tbl[b].getState(), true);
        }
        public static State lookup(State[] tbl, byte b)
        {
            return tbl[b];
        }
        public static void lookup(State[] tbl, State dst, byte b)
        {
            dst.setState(tbl[b].getState(), true);
        }
        public virtual State[] getTbl()
        {
            return this.tbl;
        }
        public  void setTbl(State[] tbl, bool copy)
        {
            if (tbl.Length != TBox8to128.ROWS)
                throw new System.ArgumentException("Table has to have exactly " + TBox8to128.ROWS + " rows");
            // With copy, each row is copied and marked immutable, so a later setValue on that row
            // throws. Without copy, the caller's rows are used as they are and keep their own
            // flags.
            if (copy)
            {
                this.tbl = TBox8to128.initNew();
                for (int i = 0; i < TBox8to128.ROWS; i++)
                {
                    this.tbl[i] = (State) tbl[i].copy();
                    this.tbl[i].setImmutable(true);
                }
            }
            else
                this.tbl = tbl;
        }
        public virtual void setValue(State x, int idx)
        {
            // Loads into the row object already in place; this throws if that row is immutable or
            // null.
            this.tbl[idx].loadFrom(x);
        }
        public void init()
        {
            // Every row starts as a fresh zeroed State.
            tbl = new State[ROWS];
            for (int i = 0; i < ROWS; i++)
                tbl[i] = new State();
        }
        public static State[] initNew()
        {
            // All 256 entries stay null until filled, as setTbl does.
            return new State[TBox8to128.ROWS];
        }

        public override int GetHashCode()
        {
            int hash = 7;
            hash = 73 * hash + Arrays.deepHashCode(this.tbl);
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
            TBox8to128 other = (TBox8to128)obj;
            if (!Arrays.deepEquals(this.tbl, other.tbl))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            // The size is -1 when no table is set.
            return "TBox8to128{tbl=" + tbl + "; size=" + ((tbl != null) ? tbl.Length : -1) + "}";
        }
    }
}
