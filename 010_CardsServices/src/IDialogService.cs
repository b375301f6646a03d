/*
 * Declares two IDialogService interfaces in separate namespaces, so the using directive decides
 * which one a caller gets; Show's okCallback takes the view model's type T.
 */
using System;
using System.Resources;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    public interface IDialogService
    {
        void Show<T>(T vm, Action<T> okCallback, bool showCancel, ILocator loc, bool showApply = true);
        void Confirm(string parameters, Func<Task> okCallback, ILocator loc);
    }
}

namespace Cards.Services.Interfaces
{
    public interface IDialogService
    {
        void Notify(string message);
    }
}
