using System.Threading.Tasks;
using Cards.Micro;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio;

/// <summary>
/// helper used to open up tabs when doing master detail views 
/// For instance a Trucking ViewModel will need to open up a tab to create a new Truck.
/// This achieve this we use a message
/// </summary>
public class OpenTabMessage
{
    public OpenTabMessage(IClose vm)
    {
        NewTab = vm;
    }

    public IClose NewTab { get; private set; }
    /// <summary>
    /// The view model is resolved from the caller's locator and initialized before the message is
    /// sent, so the tab never opens on a half-set-up view model.
    /// </summary>
    public static void Send<T>(TMessenger caller, Action<T>? initialize = null) where T : class, IClose
    {

        var vm = caller.Locator.Current.Resolve<T>();
        initialize?.Invoke(vm);

        var message = new OpenTabMessage(vm);
        caller.Send(message);

    }
    /// <summary>
    /// The message is sent only after initialize has finished, so a tab shows already loaded data.
    /// </summary>
    public static async Task Send<T>(TMessenger caller, Func<T, Task>? initialize = null) where T : class, IClose
    {
        var vm = caller.Locator.Current.Resolve<T>();
        if (initialize != null)
            await initialize(vm);

        var message = new OpenTabMessage(vm);
        caller.Send(message);

    }

    /// <summary>
    /// The id picks a registration by key when resolving, so several view models of the same type
    /// can be told apart.
    /// </summary>
    public static void Send<T>(TMessenger caller, string id) where T : class, IClose
    {
        var vm = caller.Locator.Current.Resolve<T>(id);
        var message = new OpenTabMessage(vm);
        caller.Send(message);

    }

    public static void Send<T>(TMessenger caller, string id, Action<T>? initialize) where T : class, IClose
    {
        var vm = caller.Locator.Current.Resolve<T>(id);
        initialize?.Invoke(vm);

        var message = new OpenTabMessage(vm);
        caller.Send(message);

    }

    /// <summary>
    /// Same as the keyed overload, but awaits initialize before sending the message.
    /// </summary>
    public static async Task Send<T>(TMessenger caller, string id, Func<T, Task>? initialize) where T : class, IClose
    {

        var vm = caller.Locator.Current.Resolve<T>(id);
        if (initialize != null)
            await initialize(vm);

        var message = new OpenTabMessage(vm);
        caller.Send(message);
        await Task.Delay(0);
    }
}
