/*
 * WatchAttribute carries the name of a property. DispatcherService holds one process-wide
 * IDispatcher, which starts as DefaultDispatcher and runs callbacks at once on the calling thread.
 */
using System;
using System.Threading.Tasks;

namespace Calteto.Repository
{
    public class WatchAttribute : Attribute
    {
        public WatchAttribute(string watchprop)
        {
            WatchProperty = watchprop;
        }
        public string WatchProperty { get; set; }
    }

    #region DispatcherService
    public class DispatcherService
    {
        private static IDispatcher _currentDispatcher = new DefaultDispatcher();

        static public IDispatcher CurrentDispatcher => _currentDispatcher;

        /// <summary>
        /// A null argument is ignored, so CurrentDispatcher is never null.
        /// </summary>
        public static void SetDispatcher(IDispatcher dis)
        {
            if (dis != null)
                _currentDispatcher = dis;
        }
    }

    public class DefaultDispatcher : IDispatcher
    {
        public virtual void Invoke(Action callback)
        {
            if (callback != null)
                callback();
        }

        /// <summary>
        /// A null callback gives a null Task rather than a completed one.
        /// </summary>
        public Task InvokeAsync(Func<Task> callback)
        {
            return callback?.Invoke();
        }
    }
    #endregion
}
