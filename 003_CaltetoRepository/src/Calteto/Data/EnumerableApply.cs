namespace Calteto.Data
{
    public static class EnumerableApply
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void Apply<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
