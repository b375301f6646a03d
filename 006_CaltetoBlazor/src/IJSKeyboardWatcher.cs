/*
 * Accepts key-down and key-up events and publishes keyboard arguments through an observable.
 */
using System.Reactive.Subjects;
using Microsoft.AspNetCore.Components.Web;
using Calteto.Tools;

namespace Calteto.Blazor
{
    public interface IJSKeyboardWatcher
    {
        void KeyDown(TKeyboardArgs args);
        void KeyUp(TKeyboardArgs args);
        IObservable<TKeyboardArgs> KeyPressed { get; }
    }
}
