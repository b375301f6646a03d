/*
 * Runs a synchronous callback, or an asynchronous one that can be awaited.
 */
namespace Calteto.Repository
{
    public interface IDispatcher
    {
        public void Invoke(Action callback);
        public Task InvokeAsync(Func<Task> callback);
    }
}
