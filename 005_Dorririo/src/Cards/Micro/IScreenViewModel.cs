/*
 * Lets a view model track the views attached to it and find them by type.
 */
namespace Cards.Micro
{
    using System.Collections.Generic;

    public interface IScreenViewModel
    { 
        void AttachView(object view);
        void DetachView(object view);
        IEnumerable<T> GetViews<T>();
    }
}
