/*
 * Hands out one T per string key, creating it with the parameterless constructor on first request.
 * Later requests with that key return the same instance.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace Calteto.Repository
{
    public class BaseFactory<T> where T : new()
    {
        private object getlock = new object();

        /// <summary>
        /// Static, so it is shared by every BaseFactory with the same T.
        /// </summary>
        protected static Dictionary<string, T> reps = new Dictionary<string, T>();

        // not thread safe, but I'll initialize on the front end
        public virtual T Get(string key)
        {
            lock (getlock)
            {
                if (reps.ContainsKey(key))
                {
                    return reps[key];
                }

                T t = new T();
                reps.Add(key, t);

                return t;
            }
        }
    }

}
