/*
 * Walks up from a dependency object through GetParent to find the nearest non-null DataContext,
 * the nearest DataContext of a given type, or the nearest ancestor of a given type. Each search
 * returns null or default once the chain ends. Two reflection helpers pick a method that can be
 * called with only its default argument values and invoke it.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using Calteto.UI.Tools;
using static Calteto.UI.Tools.VisualTreeEX;
using System.Reflection;

namespace Cards.Micro
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Get the first DataContext on object 
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static object GetDataContext(this DependencyObject d)
        {
            if (d == null)
            {
                return null;
            }

            // Only a FrameworkElement carries a DataContext here, so any other dependency object
            // yields null and the search moves on to its parent.
            var datacontext = (d as FrameworkElement)?.DataContext;

            if (datacontext != null)
            {
                return datacontext;
            }
            else
            {
                // The recursion ends when GetParent yields null, and the first non-null context on
                // the way up wins even if a higher ancestor holds a different one.
                var parent = d.GetParent();
                if (parent != null)
                {
                    return parent.GetDataContext();
                }
            }

            return null;
        }

        public static T GetParentDataContext<T>(this DependencyObject d)
        {
            if (d == null)
            {
                return default(T);
            }

            var datacontext = (d as FrameworkElement)?.DataContext;

            // The type test fails for null, so a null context, like one of another type, passes
            // the search on to the parent.
            if (datacontext is T)
            {
                return (T)datacontext;
            }
            else
            {
                var parent = d.GetParent();
                if (parent != null)
                {
                    return parent.GetParentDataContext<T>();
                }
            }

            return default(T);
        }

        public static T FindAncestor<T>(this DependencyObject d)
          where T : DependencyObject
        {
            // The starting object is checked first, so an element that is already a T returns
            // itself.
            for (DependencyObject current = d; current != null; current = current.GetParent())
            {
                T candidate = current as T;
                if (candidate != null)
                {
                    return candidate;
                }
            }
            return default(T);
        }

        public static MethodInfo GetFirstMethod(this Type type, string name)
        {
            // Only methods whose parameters are all optional qualify, and a parameterless method
            // qualifies with zero, so it sorts first. When nothing matches, the result is null.
            return (
                    from m in type.GetMethods() where m.Name == name && m.GetParameters().All(p => p.IsOptional)
                    orderby(m.GetParameters().Length)
                    select m
                  ).FirstOrDefault();
        }

        public static object InvokeWithDefaultParameters(this MethodInfo meth, object obj)
        {
            // Each argument is the parameter's declared default, which suits a method chosen by
            // GetFirstMethod; for a parameterless method the array is empty.
            object[] parameters = meth.GetParameters().Select(pa => pa.DefaultValue).ToArray();
            return meth.Invoke(obj, parameters);
        }
    }
}
