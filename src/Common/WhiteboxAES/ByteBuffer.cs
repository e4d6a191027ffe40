/*
 * A writer over the caller's array. Each put writes at the current position, which starts at index
 * 0, and then advances it.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// Writes into a byte array from its start on, as Java's java.nio.ByteBuffer does (big-endian).
    /// </summary>
    public class ByteBuffer
    {
        private readonly byte[] buffer;
        private int position;

        private ByteBuffer(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public static ByteBuffer wrap(byte[] array)
        {
            return new ByteBuffer(array);
        }

        public ByteBuffer put(byte b)
        {
            // There is no bounds check of its own, so writing past the end throws
            // IndexOutOfRangeException.
            buffer[position++] = b;
            return this;
        }

        public ByteBuffer put(byte[] src, int offset, int length)
        {
            System.Array.Copy(src, offset, buffer, position, length);
            position += length;
            return this;
        }

        public ByteBuffer putShort(short value)
        {
            // The high byte goes first: 0x1234 writes 0x12, then 0x34.
            return put((byte)(value >> 8)).put((byte)value);
        }

        public byte[] array()
        {
            // Returns the wrapped array itself, including any bytes not yet written.
            return buffer;
        }
    }
}
