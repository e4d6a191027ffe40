/*
 * Holds one 32-bit word as four bytes, least significant first, and converts it to and from a long
 * through Utils. Bytes may be wrapped without copying or copied in. get returns the live array, so
 * writes through it change the word; State.setColumn reads these bytes as a column.
 */
using System;
using System.Text;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class W32b : Copyable
    {
        public const int WIDTH = 4;

        /// <summary>
        /// Index 0 holds the low byte.
        /// </summary>
        protected internal byte[] b;

        /// <summary>
        /// Default constructor, sets 0.
        /// </summary>
        public W32b()
        {
            init();
        }

        public W32b(byte[] b, bool copy)
        {
            // Without copy, the caller's array is kept with no length check; only set(byte[],
            // bool) checks the length.
            if (copy)
                this.b = Arrays.copyOf(b, WIDTH);
            else
                this.b = b;
        }

        public W32b(long a)
        {
            init();
            // 0x0A0B0C0D is stored as 0D 0C 0B 0A.
            Utils.long2byte(b, a);
        }

        public void init()
        {
            b = initNew();
        }

        public static byte[] initNew()
        {
            return new byte[WIDTH];
        }

        /// <summary>
        /// Returns the underlying bytes. No deep copying is done. This is done to
        /// maximize speed, compactness etc.
        /// </summary>
        public virtual byte[] get()
        {
            return this.b;
        }

        public virtual long getLong()
        {
            // Inverse of set(long) for the low 32 bits.
            return Utils.byte2long(get());
        }

        public virtual byte[] getCopy()
        {
            return Arrays.copyOf(b, WIDTH);
        }

        public virtual void set(byte[] b)
        {
            set(b, true);
        }

        public virtual void set(long a)
        {
            // Writes into the current array in place, so holders of get() see the change.
            Utils.long2byte(b, a);
        }

        public virtual void set(byte[] b, bool copy)
        {
            // The array must hold exactly four bytes.
            if (b.Length != WIDTH)
                throw new System.ArgumentException("Width has to be " + WIDTH);
            if (copy)
                this.b = Arrays.copyOf(b, WIDTH);
            else
                this.b = b;
        }

        public virtual void loadFrom(W32b src)
        {
            // Copies into the existing array rather than replacing it.
            Array.Copy(src.get(), 0, this.b, 0, WIDTH);
        }

        public virtual Copyable copy()
        {
            return new W32b(get(), true);
        }

        public static long W32b2long(W32b w)
        {
            return Utils.byte2long(w.get());
        }

        public static byte[] W32b2byte(W32b w)
        {
            // Returns the live array, not a copy.
            return w.get();
        }

        public static void long2W32b(long a, W32b w)
        {
            w.set(a);
        }

        public static void byte2W32b(byte[] b, W32b w)
        {
            // Goes through set(byte[]), which copies and checks the length.
            w.set(b);
        }

        public override int GetHashCode()
        {
            int hash = 5;
            hash = 41 * hash + Arrays.GetHashCode(this.b);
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
            W32b other = (W32b)obj;
            if (!Arrays.Equals(this.b, other.b))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            if (this.b == null)
            {
                return "W32b{b=null}";
            }

            StringBuilder builder = new StringBuilder();
            int l = this.b.Length;
            for (int i = 0; i < l; i++)
            {
                builder.Append(String.Format("0x{0:X2}", b[i]));
                if ((i + 1) != l)
                {
                    builder.Append(", ");
                }
            }
            return "W32b{b=" + builder.ToString() + ";mem=" + this.b + "}";
        }
    }
}
