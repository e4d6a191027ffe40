namespace LandeRen.Foundation.Common.WhiteboxAES
{
    /// <summary>
    /// XORs a number of 32-bit words through XORBox tables: the first with the second, the result
    /// with the third, and so on, one box per step.
    /// </summary>
    public class XORCascade
    {
        private readonly XORBox[] boxes;

        public XORCascade(int words)
        {
            boxes = new XORBox[words - 1];
            for (int i = 0; i < boxes.Length; i++)
                boxes[i] = new XORBox();
        }

        public long xor(long[] words)
        {
            long result = words[0];
            for (int i = 0; i < boxes.Length; i++)
                result = boxes[i].xor(result, words[i + 1]);
            return result;
        }

        public XORBox[] getBoxes()
        {
            return boxes;
        }
    }
}
