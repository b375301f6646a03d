/*
 * Task search flags that notify on change, plus a SearchNone action.
 */
namespace DorriRio.Services
{
    using System.ComponentModel;
    using Dorririo.UI.Tasks;

    public interface ISearchSettings : ITaskSearchFlags, INotifyPropertyChanged
    {
        void SearchNone();
    }
}
