/*
 * Reads, sets and invokes members by name at runtime through reflection, looking them up on the
 * object's runtime type. Property reads can follow a dotted path. The other helpers report a
 * missing member by returning false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calteto.Tools
{
    public static class ReflectionEx
    {
        /// <summary>
        /// Get the value of a property, which maybe nested, e.g. child.sub.subsub
        /// </summary>
        public static object GetPropertyValue(this object obj, string property)
        {
            // Each step looks the next name up on the runtime type of the value just read, so
            // "Child.Name" finds Name even when Child is declared as object.
            Type t = obj.GetType();
            string[] p = property.Split('.');
            object o = obj;
            foreach (var pp in p)
            {
                o = t.GetRuntimeProperty(pp)?.GetValue(o);
                t = o?.GetType();
                // An unknown name or a null value along the path makes o null and ends the walk,
                // so the result is null.
                if (t == null) break;
            }
            return o;
        }

        /// <summary>
        /// Return collection of property names for a Type
        /// </summary>
        public static IEnumerable<string> GetPropertyNames(this Type t)
        {
            // GetRuntimeProperties also returns non-public, static and indexer properties.
            return t.GetRuntimeProperties().Select(p => p.Name);
        }

        public static IEnumerable<string> GetPublicInstancePropertyNames(this Type t)
        {
            // Keeps only properties with a public instance getter and no index parameters, so
            // set-only properties and indexers are left out.
            return t.GetRuntimeProperties().Where(p => p.GetMethod is not null && p.GetMethod.IsStatic == false && p.GetMethod.IsPublic && p.GetIndexParameters().Length == 0).Select(p => p.Name);
        }

        public static IEnumerable<string> GetIgnoredPropertyNames(this Type t)
        {
            var props = t.GetRuntimeProperties();
            var r1 = props.Where(p => p.GetIndexParameters().Length != 0).Select(p => p.Name);
            // A property counts as ignored if it is an indexer or has any attribute whose type
            // name contains "Ignore"; Union drops names that match both rules.
            return props.Where(p => p.CustomAttributes.Where(a => a.AttributeType.Name.Contains("Ignore")).Any()).Select(p => p.Name).Union(r1);
        }

        public static bool TryGetProperty(this object obj, string property, out object value)
        {
            var propertyObject = obj.GetType().GetRuntimeProperty(property);
            if (propertyObject != null)
            {
                value = propertyObject.GetValue(obj);
                return true;
            }
            value = null!;
            return false;
        }

        public static bool MultiTryGetProperty(this object obj, IEnumerable<string> properties, out object value)
        {
            // Tries the names in order and returns the first property that exists, even if its
            // value is null.
            foreach (var item in properties)
            {
                if (obj.TryGetProperty(item, out value))
                {
                    return true;
                }
            }
            value = null!;
            return false;
        }

        public static bool TrySetProperty(this object obj, string property, object value)
        {
            var propertyObject = obj.GetType().GetRuntimeProperty(property);
            // Only properties with a public setter are written; a read-only or privately set
            // property gives false.
            if (propertyObject is not null && propertyObject.SetMethod is not null 
                                           && propertyObject.SetMethod.IsPublic)
            {
                propertyObject.SetValue(obj, value);
                return true;
            }
            return false;
        }

        public static MethodInfo? GetMethodInvoker(this object obj, string method, params Type[] types)
        {
            var methodObject = obj.GetType().GetRuntimeMethod(method, types);
            if (methodObject is not null)
            {
                return methodObject;
            }
            return null;
        }

        public static object? TryInvoke(this object obj, string method, params object[] parameters)
        {
            if (obj is not null)
            {
                // Argument types come from each argument's runtime type, so every argument must be
                // non-null.
                var paramTypes = parameters.Select(p => p.GetType()).ToArray();
                var m = obj.GetMethodInvoker(method, paramTypes);
                if (m is not null)
                {
                    // Invoke returns null for void methods, so a null result does not show whether
                    // a call happened.
                    return m.Invoke(obj, parameters);
                }
            }
            return null;
        }


    }

}
