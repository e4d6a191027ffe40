/*
 * Names a 256-row table mapping one byte to a 16-byte State.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class T1Box : TBox8to128
    {
        public T1Box() : base()
        {

        }
    }
}
