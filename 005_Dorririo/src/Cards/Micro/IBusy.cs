/*
 * Closable screen that also reports whether it is busy.
 */
namespace Cards.Micro
{
    public interface IBusy : IClose
    {
        bool IsBusy { get; }
    }
}
