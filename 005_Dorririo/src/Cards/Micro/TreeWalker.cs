/*
 * Helpers for walking WPF trees. The depth-first searches use an explicit stack over the logical
 * tree, and ForMeAndAllChildren can also follow extra child getters registered per type. A
 * separate recursive enumeration covers the visual tree, and IsParent searches the logical
 * ancestors. Exceptions thrown during the stack-based walks are written to the console and
 * swallowed, so callers see a partial walk, false or null instead of an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Cards.Micro
{
    public static class TreeWalker
    {
        /// <summary>
        /// Getters are keyed by exact runtime type, so one registered for a base type is not used
        /// for subclasses.
        /// </summary>
        private static Dictionary<Type, Func<DependencyObject, DependencyObject[]>> _getChildren =
            new Dictionary<Type, Func<DependencyObject, DependencyObject[]>>();

        /// <summary>
        /// walkAction runs on every node reached, including the ones skip rejects; skip only stops
        /// the walk from going into that node's children. Children are pushed in order and popped
        /// in reverse, so later siblings are visited first.
        /// </summary>
        public static void ForMeAndAllChildren(
            this DependencyObject d,
            Action<DependencyObject> walkAction,
            Predicate<DependencyObject> skip = null)
        {
            try
            {
                var stack = new Stack<DependencyObject>();

                void AddChildren(IEnumerable children)
                {
                    foreach (object child in children)
                    {
                        var dep = child as DependencyObject;
                        if (dep != null)
                        {
                            stack.Push(dep);
                        }
                    }
                }

                stack.Push(d);
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    walkAction(current);
                    if (skip == null || !skip(current))
                    {
                        AddChildren(LogicalTreeHelper.GetChildren(current));
                        // Children from both the logical tree and a registered getter are pushed,
                        // so a node returned by both is visited twice.
                        if (_getChildren.ContainsKey(current.GetType()))
                        {
                            AddChildren(_getChildren[current.GetType()](current));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Pre-order walk of the visual tree. It goes on into every child whether or not that child
        /// matches, so matches nested inside other matches are returned too.
        /// </summary>
        public static IEnumerable<T> Children<T>(this DependencyObject d) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                var typed = child as T;
                if (typed != null)
                {
                    yield return typed;
                }

                foreach (T descendant in Children<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        public static void RegisterChildren<T>(Func<DependencyObject, DependencyObject[]> getChild)
        {
            // Dictionary.Add throws if a getter for the same type is already registered.
            _getChildren.Add(typeof(T), getChild);
        }

        /// <summary>
        /// The walk starts at the logical parent, so d itself is never tested. The stack holds at
        /// most one node because each step pushes only the next parent. For a node without a
        /// logical parent, the predicate is called once with null.
        /// </summary>
        public static bool IsParent(this DependencyObject d, Predicate<DependencyObject> walkAction)
        {
            try
            {
                var stack = new Stack<DependencyObject>();
                var parent = LogicalTreeHelper.GetParent(d);
                stack.Push(parent);
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    if (walkAction(current))
                    {
                        return true;
                    }
                    parent = LogicalTreeHelper.GetParent(current);
                    if (parent != null)
                    {
                        stack.Push(parent);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// d itself is tested first. Because children are pushed in order, the last child's subtree
        /// is searched before those of earlier siblings, which decides which match is "first".
        /// Returns null when nothing matches.
        /// </summary>
        public static DependencyObject GetFirst(this DependencyObject d, Predicate<DependencyObject> walkAction)
        {
            try
            {
                var stack = new Stack<DependencyObject>();
                stack.Push(d);
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    if (walkAction(current))
                    {
                        return current;
                    }
                    foreach (object child in LogicalTreeHelper.GetChildren(current))
                    {
                        var dep = child as DependencyObject;
                        if (dep != null)
                        {
                            stack.Push(dep);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds the list eagerly, with at most one result per root; roots with no match add
        /// nothing.
        /// </summary>
        public static IEnumerable<DependencyObject> GetFirsts(
            this IEnumerable<DependencyObject> ds,
            Predicate<DependencyObject> walkAction)
        {
            var found = new List<DependencyObject>();
            foreach (DependencyObject d in ds)
            {
                var first = GetFirst(d, walkAction);
                if (first != null)
                {
                    found.Add(first);
                }
            }
            return found;
        }
    }
}
