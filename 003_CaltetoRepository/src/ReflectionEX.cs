/*
 * Resolves property paths on objects by reflection. A dotted path is walked one segment at a time:
 * each segment is found as a public, non-indexed instance property by exact name, and its value
 * becomes the object for the rest of the path. An IDocumentVM is replaced by its Document at every
 * step. GetProperty and SetProperty build on this resolution. Generic-method invocation by name
 * and exception-free list add and remove complete the helpers.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace Calteto.Repository
{
    public static class ReflectionEX
    {
        //obj extensions
        public static IEnumerable<Property> Properties(this object obj)
        {
            if (obj == null)
                return Enumerable.Empty<Property>();
            else
                return obj.GetType().TypeProperties(obj);
        }

        public static IEnumerable<Property> TypeProperties(this Type t, object obj)
        {
            if (t == null)
                return Enumerable.Empty<Property>();

            // Indexers are skipped, since a Property wraps a plain property read and write.
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Count() == 0)
                .Select(p => new Property(obj, p));
        }

        public static Property Property(this object obj, string property)
        {
            if (obj == null || property == null)
                return null;
            // Resolution recurses through this method at each segment, so view models nested
            // inside a path are unwrapped too.
            if (obj is IDocumentVM doc)
                return doc.Document.MainProperty(property);

            return obj.MainProperty(property);
        }

        private static Property MainProperty(this object obj, string property)
        {
            // A path containing '[' resolves only to the collection that is being edited:
            // "Items.Insert[2]" or "Items.Remove[x]" resolves "Items". Any other bracketed path
            // gives null.
            if (property.Contains('[' ))
            {
                if (property.Contains(".Insert["))
                {
                    int i = property.IndexOf(".Insert[");
                    return obj.MainProperty(property.Substring(0, i));
                }
                    
                if (property.Contains(".Remove["))
                {
                    int i = property.IndexOf(".Remove[" );
                    return obj.MainProperty(property.Substring(0, i));
                }
                return null;
            }
            if (property.Contains('.'))
            {
                // Splits at the first dot only: "Customer.Address.City" reads Customer, then
                // resolves "Address.City" on its value. A null value along the way ends in null.
                var props = property.Split('.', 2);
                var prop = obj.InternalProperty(props[0]);
                if (prop == null)
                    return null;

                var name = props[1];
                return prop.Get().Property(name);
            }
            return obj.InternalProperty(property);
        }

        public static (object src, string name) GetPropertyNameValue(this object src, string propName)
        {
            if (src == null || propName == null)
                return (src, propName);
            if (propName.Contains("."))
            {
                var props = propName.Split(".", 2);
                return src.GetPropertyNameValue(props[0]).GetPropertyNameValue(props[1]);
            }
            return (src, propName);
        }

        public static object GetProperty(this object obj, string property)
        {
            return obj?.Property(property)?.Get();            
        }

        /// <summary>
        /// Returns false only when no property resolves. What Set does with the value is up to
        /// Property.
        /// </summary>
        public static bool SetProperty(this object obj, string property, object value)
        {
            var pr = obj?.Property(property);
            if (pr == null)
                return false;

            pr.Set(value);
            return true; ;
        }

        /// <summary>
        /// The match is case-sensitive and the first one wins.
        /// </summary>
        static Property InternalProperty(this object obj, string property)
        {
            if(obj == null)
                return null;
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == property && p.GetIndexParameters().Count() == 0)
                .Select(p => new Property(obj, p))
                .FirstOrDefault();
        }

        /// <summary>
        /// Picks the first public generic method with this name, one type parameter and as many
        /// parameters as were passed. Argument types are not compared. Returns null when no method
        /// matches.
        /// </summary>
        public static object InvokeGeneric(this object obj, string method, Type typeParameter, params object[] parameters)
        {
            var generic = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == method && m.IsGenericMethodDefinition)
                .Select(m => new { m = m, tp = m.GetGenericArguments() })
                .Select(a => new { a.m, a.tp, pp = a.m.GetParameters() })
                .Where(a => a.tp.Length == 1 && a.pp.Length == parameters.Length)
                .Select(a => a.m)
                .FirstOrDefault();
            if (generic == null)
                return null;
            var method_final = generic.MakeGenericMethod(typeParameter);
            return method_final.Invoke(obj, parameters);
        }

        public static object InvokeGeneric(this object obj, string method, Type type1, Type type2, params object[] parameters)
        {
            return obj.GetType().GetMethod(method).MakeGenericMethod(type1, type2).Invoke(obj, parameters);
        }

        /// <summary>
        /// Any exception from Add is caught and reported as false, for example from a read-only
        /// list, a fixed-size list or an item of the wrong type.
        /// </summary>
        public static bool TryAdd(this IList list, object item)
        {
            try
            {
                list.Add(item);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// As with TryAdd, any exception from Remove is caught and turned into false.
        /// </summary>
        public static bool TryRemove(this IList list, object item)
        {
            try
            {
                list.Remove(item);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public interface demo
        {
            string Foo<T>();
        }

    }
}
