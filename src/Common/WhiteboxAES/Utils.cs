/*
 * Bit and byte helpers: an integer base-2 logarithm, packing 32-bit words between longs and 4-byte
 * little-endian arrays, a ceiling for bounded doubles, and a bit-string dump of int arrays.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class Utils
    {
        /// <summary>
        /// Floor of log2: 1000 shifts right by 8 to 3 (log 8), then adds 3&gt;&gt;&gt;1 = 1, giving
        /// 9. Inputs 0 and 1 both give 0.
        /// </summary>
        public static int binlog(int bits)
        {
            // position counter
            int log = 0;
            if ((bits & 0xffff0000) != 0)
            {
                bits >>>= 16;
                log = 16;
            }
            if (bits >= 256) { bits >>>= 8; log += 8;}
            if (bits >= 16)  { bits >>>= 4; log += 4;}
            if (bits >= 4)   { bits >>>= 2; log += 2;}
            return log + (bits >>> 1);
        }
        public static long byte2long(byte[] b)
        {
            // b[0] is the least significant byte; only the first four bytes are read.
            return (long)(b[0] & 0xFF) | (long)(b[1] & 0xFF) << 8 | (long) (b[2] & 0xFF) << 16 | (long) (b[3] & 0xFF) << 24;
        }

        public static void long2byte(byte[] b, long a)
        {
            // 0x12345678 becomes 78 56 34 12; bits above 32 are dropped.
            b[0] = (byte)(a & 0xFF);
            b[1] = (byte)(a >>> 8 & 0xFF);
            b[2] = (byte)(a >>> 16 & 0xFF);
            b[3] = (byte)(a >>> 24 & 0xFF);
        }

        public static byte[] long2byte(long a)
        {
            byte[] ret = new byte[4];
            long2byte(ret, a);
            return ret;
        }

        public static byte long2byte(long a, int idx)
        {
            // idx 0-3 picks a byte; idx 1 of 0x12345678 gives 0x56.
            return (byte)(a >>> 8 * idx & 0xFF);
        }

        public static long byte2long(byte a, int idx)
        {
            return (long)(a & 0xFF) << 8 * idx;
        }

        private const int BIG_ENOUGH_INT = 16 * 1024;
        private const double BIG_ENOUGH_FLOOR = BIG_ENOUGH_INT;
        public static int ceil(double x)
        {
            // Truncation equals floor while 16384 - x is non-negative. For 2.3: 16381.7 truncates
            // to 16381, giving 3; for 2.0 the result is 2.
            return BIG_ENOUGH_INT - (int)(BIG_ENOUGH_FLOOR - x);
        }
        public static string toBinaryString(int[] input)
        {
            string output = "";
            for (int i = 0; i < input.Length; i++)
            {
                int tmp = input[i];
                for (int k = 0; k < 32; k++)
                {
                    // Least significant bit first, 32 characters per int, with groups separated by
                    // spaces; 5 starts "101".
                    int bit = (tmp >>> k) & 0x01;
                    output += bit;
                }
                if (i != input.Length - 1)
                {
                    output += " ";
                }
            }
            return output;
        }
    }
}
