/*
 * Contract for order screens that can load more of their list.
 */
namespace Cards.Material
{
    public interface IOrderViewModel
    {
        void ShowMore();
    }
}
