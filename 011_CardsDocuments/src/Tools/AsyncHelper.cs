/*
 * Waits up to one second; Result then blocks until the task completes.
 */
using System.Threading.Tasks;

namespace Cards.Documents.Tools;

public static class AsyncHelper
{
    public static T Run<T>(this Task<T> task)
    {
        task.Wait(1000);
        return task.Result;
    }
}
