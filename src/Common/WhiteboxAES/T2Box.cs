/*
 * Names a 256-entry table mapping one byte to a 32-bit word.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class T2Box : TBox8to32
    {
        public T2Box() : base()
        {

        }
    }
}
