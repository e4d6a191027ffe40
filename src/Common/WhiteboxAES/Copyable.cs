/*
 * Contract for types that return a copy of themselves, typed as Copyable.
 */
namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public interface Copyable
    {
        Copyable copy();
    }
}
