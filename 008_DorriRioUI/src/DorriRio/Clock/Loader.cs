/*
 * Returns a task's result only once it has run to completion, otherwise the fallback, so reading
 * never blocks or rethrows a fault or cancellation.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Dorririo.Clock
{
    public class Loader<T>
    {
        Task<T> task;
        T alt;

        public Loader(Task<T> t, T alternate)
        {
            this.task = t;
            this.alt = alternate;
        }

        public T Get() => task.Status == TaskStatus.RanToCompletion
            ? task.Result
            : alt;
    }
}
