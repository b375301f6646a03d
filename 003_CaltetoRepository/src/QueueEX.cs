/*
 * Adds a Queue extension that enqueues each item in enumeration order.
 */
namespace Calteto.Repository;

public static class QueueEX
{
    public static void AddRange<T>(this Queue<T> q, IEnumerable<T> items)
    {
        foreach (var item in items) q.Enqueue(item);
    }
}
