/*
 * Holds a 16-byte AES state as a 4x4 grid stored row-major, with index helpers for row-major,
 * column-major and transposed access. Bytes are read and written by flat index or by (row,
 * column), loaded from W32b columns, copied, or transposed in place or into a new State. An
 * immutable flag makes set, init, setState and loadFrom throw; TBox8to128 sets it on the rows it
 * copies. Constructors and setState either copy the caller's array or keep it as the backing
 * store, in which case changes made through either side show in both.
 */
using System;
using System.Text;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class State : Copyable
    {
        public const int BYTES = 16;
        public const int ROWS = 4;
        public static readonly int COLS = 4;

        /// <summary>
        /// Backing array; row i, column j sits at i*4+j.
        /// </summary>
        protected internal byte[] state;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public State()
        {
            init();
        }

        // -------------------- constructors --------------------
        public State(byte[] state)
        {
            // Keeps the caller's array with no copy and no length check.
            this.state = state;
        }

        /// <summary>
        /// Defaults to false; setImmutable changes it.
        /// </summary>
        protected internal bool immutable;

        public State(byte[] state, bool copy)
        {
            if (copy)
                this.state = Arrays.copyOf(state, BYTES);
            else
                this.state = state;
        }

        public State(byte[] state, bool copy, bool transpose)
        {
            // When transposing, a fresh array is always filled, so copy is not consulted. Entry i
            // reads state[transpose(i)], so entry 1 reads entry 4.
            if (transpose)
            {
                // loads a somewhat transposed state...
                init();
                for (int i = 0; i < BYTES; i++)
                    this.state[i] = state[State.transpose(i)];
            }
            else
            {
                if (copy)
                    this.state = Arrays.copyOf(state, BYTES);
                else
                    this.state = state;
            }
        }

        /// <summary>
        /// Zeroes this state.
        /// </summary>
        public virtual void zero()
        {
            Arrays.fill(state, (byte)0);
        }

        /// <summary>
        /// Returns byte at a given index (useful for easily swapping bytes around)
        /// </summary>
        /// <param name="idx"> Index </param>
        public virtual byte get(int idx)
        {
            if (idx < 0 || idx >= BYTES)
                throw new System.ArgumentException("Invalid byte requested");
            return state[idx];
        }

        /// <summary>
        /// Sets byte at a given index (useful for easily swapping bytes around)
        /// </summary>
        /// <param name="idx"> Index </param>
        public virtual void set(byte b, int idx)
        {
            if (idx < 0 || idx >= BYTES)
                throw new System.ArgumentException("Invalid byte requested");
            // Checks run in order: index range, then null array, then immutability.
            if (this.state == null)
                throw new System.NullReferenceException("State is not initialized");

            if (immutable)
                throw new System.Exception("State is set as immutable, cannot change");
            state[idx] = b;
        }

        /// <summary>
        /// i * 4 + j = index of (i,j)
        /// </summary>
        public static int getIdx(int i, int j)
        {
            return i * State.COLS + j;
        }

        /// <summary>
        /// j * 4 + i = index of (i,j)
        /// </summary>
        public static int getCIdx(int i, int j)
        {
            return j * State.ROWS + i;
        }

        public static int getTIdx(int idx)
        {
            // getTIdx(6) = getCIdx(1, 2) = 9, the same mapping as transpose(int).
            return getCIdx(idx / State.COLS, idx % State.ROWS);
        }

        public static int transpose(int idx)
        {
            // transpose(6) = 1 + 4*2 = 9, and transpose(9) = 2 + 4*1 = 6, so applying it twice
            // restores the index.
            return idx / State.COLS + State.ROWS * (idx % State.ROWS);
        }

        /// <summary>
        /// Regular i,j where (i,j)=(idx/4,idx%4)
        /// </summary>
        public virtual byte get(int i, int j)
        {
            return get(getIdx(i, j));
        }

        /// <summary>
        /// Column major i,j where (i,j)=(idx%4,idx/4)
        /// </summary>
        public virtual byte getC(int i, int j)
        {
            return get(getCIdx(i, j));
        }

        /// <summary>
        /// Regular idx  where (i,j)=(idx/4,idx%4)
        /// </summary>
        public virtual byte getT(int idx)
        {
            return get(getTIdx(idx));
        }

        /// <summary>
        /// Set regular i,j where (i,j)=(idx/4,idx%4)
        /// </summary>
        public virtual void set(byte b, int i, int j)
        {
            set(b, getIdx(i, j));
        }

        /// <summary>
        /// Set column major i,j where (i,j)=(idx%4,idx/4)
        /// </summary>
        public virtual void setC(byte b, int i, int j)
        {
            set(b, getCIdx(i, j));
        }

        /// <summary>
        /// Set regular idx  where (i,j)=(idx/4,idx%4)
        /// </summary>
        public virtual void setT(byte b, int idx)
        {
            set(b, getTIdx(idx));
        }

        /// <summary>
        /// Sets the state based on W32b column
        /// </summary>
        public virtual void setColumn(W32b col, int idx)
        {
            // Writes the word down column idx of the row-major grid: idx 2 fills 2, 6, 10 and 14,
            // with byte 0 in row 0. idx must be 0-3 for the four writes to form one column.
            byte[] bs = col.get();
            this.state[idx] = bs[0];
            this.state[idx + 4] = bs[1];
            this.state[idx + 8] = bs[2];
            this.state[idx + 12] = bs[3];
        }

        /// <summary>
        /// Initializes state
        /// </summary>
        public void init()
        {
            if (immutable)
                throw new System.Exception("State is set as immutable, cannot change");
            // Replaces the array, dropping any array shared with a caller.
            state = new byte[BYTES];
        }

        public static byte[] initExt()
        {
            // Gives a fresh zeroed 16-byte array without touching any State.
            return new byte[BYTES];
        }

        // -------------------- getters and setters --------------------

        /// <summary>
        /// State size: 16B = 4x4B
        /// </summary>
        public virtual byte[] getState()
        {
            // Returns the backing array itself, so writes through it bypass the immutable flag
            // checks.
            return state;
        }

        public virtual byte[] getStateCopy()
        {
            return Arrays.copyOf(state, BYTES);
        }


        public virtual void setState(byte[] state)
        {
            setState(state, true);
        }

        public virtual void setState(byte[] state, bool copy)
        {
            // The array must be exactly 16 bytes long.
            if (state.Length != BYTES)
                throw new System.ArgumentException("XOR table has to have 8 sub-tables");
            if (immutable)
                throw new System.Exception("State is set as immutable, cannot change");
            if (copy)
                this.state = Arrays.copyOf(state, BYTES);
            else
                this.state = state;
        }

        /// <summary>
        /// Loads sate from src. essentially does copy
        /// </summary>
        public virtual void loadFrom(State src)
        {
            if (immutable)
                throw new System.Exception("State is set as immutable, cannot change");
            // Writes into the existing backing array, so anyone sharing that array sees the new
            // bytes.
            Array.Copy(src.getState(), 0, this.state, 0, BYTES);
        }

        public static void copy(State src, State dst)
        {
            // Throws if dst is immutable, since setState checks the flag.
            dst.setState(src.getState(), true);
        }

        public virtual Copyable copy()
        {
            // The new State starts mutable, whatever this one's flag is.
            return new State(getState(), true);
        }

        public virtual bool isImmutable()
        {
            return immutable;
        }

        public virtual void setImmutable(bool immutable)
        {
            this.immutable = immutable;
        }

        public virtual State transpose()
        {
            byte[] output = new byte[BYTES];

            for (int i = 0; i < BYTES; i++)
            {
                output[i] = getT(i);
            }

            // Swaps in a new array and returns this for chaining. getTranspose below leaves its
            // argument unchanged.
            this.state = output;

            return this;
        }

        public static State getTranspose(State s)
        {
            byte[] output = new byte[BYTES];

            for (int i = 0; i < BYTES; i++)
            {
                output[i] = s.getT(i);
            }

            return new State(output);
        }

        public override int GetHashCode()
        {
            int hash = 7;
            hash = 59 * hash + Arrays.GetHashCode(this.state);
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // State.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            State other = (State)obj;
            if (!Arrays.Equals(this.state, other.state))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            if (this.state == null)
            {
                return "State{state=null}";
            }

            StringBuilder builder = new StringBuilder();
            int l = this.state.Length;
            for (int i = 0; i < l; i++)
            {
                // Two uppercase hex digits per byte, separated by spaces, e.g. "00 1F A0".
                builder.Append(string.Format("{0:X2}", state[i]));
                if ((i + 1) != l)
                {
                    builder.Append(" ");
                }
            }
            return builder.ToString();
        }
    }
}
