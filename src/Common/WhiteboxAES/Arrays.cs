using System;
using System.Collections;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// The helpers of Java's java.util.Arrays that the whitebox tables use: copies padded or cut
    /// to a length, and hashes and equality by content, nested arrays included.
    /// </summary>
    public static class Arrays
    {
        private static readonly IEqualityComparer byContent = StructuralComparisons.StructuralEqualityComparer;

        public static T[] copyOf<T>(T[] original, int newLength)
        {
            T[] copy = new T[newLength];
            Array.Copy(original, copy, Math.Min(original.Length, newLength));
            return copy;
        }

        public static void fill(byte[] a, byte value)
        {
            for (int i = 0; i < a.Length; i++)
                a[i] = value;
        }

        public static int GetHashCode(Array a)
        {
            return byContent.GetHashCode(a);
        }

        public static bool Equals(Array a, Array b)
        {
            return byContent.Equals(a, b);
        }

        public static int deepHashCode(Array a)
        {
            return byContent.GetHashCode(a);
        }

        public static bool deepEquals(Array a, Array b)
        {
            return byContent.Equals(a, b);
        }
    }
}
