/*
 * Lists an enum's members by reading its literal fields through reflection. EnumValue wraps each
 * member together with display text taken from a Display or Description attribute. The generic
 * GetValues puts a leading default entry in front when given a Nullable enum. Each abstract list
 * class calls EnumHelper once in its constructor and then enumerates that cached list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Calteto.Tools
{
    public static class EnumHelper
    {
        /// <summary>
        /// A Nullable&lt;E&gt; gives default (null) first and then each member of E through the
        /// non-generic GetValues. An enum gives its members, and any other type gives an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<T> GetValues<T>()
        {
            var type = typeof(T);
            if (type.GetTypeInfo().IsGenericType &&
                  type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var baseValues = GetValues(type.GetTypeInfo().GenericTypeArguments.First());
                var vals = new List<T>();
                vals.Add(default);
                foreach (var baseVal in baseValues)
                    vals.Add((T)baseVal);
                return vals;
            }

            if (type.GetTypeInfo().IsEnum)
            {
                var items = new List<T>();
                // Only literal fields are enum members, so the filter skips the instance field
                // that holds the underlying value.
                var fields = from f in type.GetTypeInfo().DeclaredFields
                             where f.IsLiteral
                             select f;
                
                foreach (var fi in fields)
                {
                    // Enum member fields are static, so GetValue ignores the object passed in.
                    var nval = fi.GetValue(type);
                    items.Add((T)nval);
                }
                return items;
            }

            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Wraps each member of T in an EnumValue whose DisplayName is computed at construction
        /// through Display.
        /// </summary>
        public static IEnumerable<EnumValue<T>> GetDisplayAndValues<T>() 
            where T : struct, Enum
        {
            var type = typeof(T);
            if (type.GetTypeInfo().IsGenericType &&
                  type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var baseValues = GetValues(type.GetTypeInfo().GenericTypeArguments.First()).OfType<T>();
                var vals = new List<EnumValue<T>>();
                vals.Add(EnumValue<T>.Default());
                foreach (var baseVal in baseValues)
                    vals.Add(new(baseVal));
                return vals;
            }

            if (type.GetTypeInfo().IsEnum)
            {
                var items = new List<EnumValue<T>>();
                var fields = from f in type.GetTypeInfo().DeclaredFields
                             where f.IsLiteral
                             select f;

                foreach (var fi in fields)
                {
                    var nval = fi.GetValue(type);
                    items.Add(new((T)nval));
                }
                return items;
            }

            return Enumerable.Empty<EnumValue<T>>();
        }

        /// <summary>
        /// Works like the previous overload, but creates the caller's EnumValue subclass T for each
        /// member through at, so that subclass's constructor decides what is stored.
        /// </summary>
        public static IEnumerable<T> GetDisplayAndValues<T, K>()
            where T : EnumValue<K>
            where K : struct, Enum
        {
            var type = typeof(K);
            if (type.GetTypeInfo().IsGenericType &&
                  type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var baseValues = GetValues(type.GetTypeInfo().GenericTypeArguments.First()).OfType<K>();
                var vals = new List<T>();
                var blank = at<T, K>(null) is not null and var blankKey ? blankKey : null;
                vals.Add(blank);
                foreach (var baseVal in baseValues)
                {
                    if (at<T, K>(baseVal) is not null and var key)
                        vals.Add(key);
                }
                return vals;
            }

            if (type.GetTypeInfo().IsEnum)
            {
                var items = new List<T>();
                var fields = from f in type.GetTypeInfo().DeclaredFields
                             where f.IsLiteral
                             select f;

                foreach (var fi in fields)
                {
                    var alter = fi.GetValue(type);
                    if (alter is K data)
                        items.Add(at<T, K>(data));
                }
                return items;
            }

            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Activator matches a public constructor of T against the boxed value, so T must declare
        /// one that accepts it.
        /// </summary>
        internal static T at<T, K>(K? val)
            where T : EnumValue<K>
            where K : struct, Enum
        {
            return Activator.CreateInstance(typeof(T), val) as T;
        }

        /// <summary>
        /// Returns the members boxed in an object array. A non-enum type throws ArgumentException
        /// instead of returning an empty result the way the generic overload does.
        /// </summary>
        public static System.Collections.IEnumerable GetValues(Type enumType)
        {
            if (!enumType.GetTypeInfo().IsEnum)
            {
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            var values = new List<object>();
            foreach (var field in from field in enumType.GetTypeInfo().DeclaredFields
                                  where field.IsLiteral
                                  select field)
            {
                var value = field.GetValue(enumType);
                if (value != null)
                {
                    values.Add(value);
                }
            }
            return values.ToArray();
        }
    }

    /// <summary>
    /// Pairs a nullable enum value with its display text. Only the constructors set DisplayName, so
    /// assigning Value later leaves the old name in place. The parameterless constructor leaves
    /// both null.
    /// </summary>
    public class EnumValue<T>
        where T : struct, Enum
    {
        public EnumValue(T value)
        {
            Value = value;
            DisplayName = value.Display();
        }

        public EnumValue(T? value)
        {
            Value = value;
            // A null value gives a null DisplayName; Default uses this to build the blank entry.
            DisplayName = value?.Display();
        }

        public EnumValue()
        {
        }

        /// <summary>
        /// A wrapper whose Value is null converts to default(T), the member with underlying number
        /// 0.
        /// </summary>
        public static implicit operator T(EnumValue<T> val) => val.Value.GetValueOrDefault();
        public static implicit operator EnumValue<T>(T val) => new EnumValue<T>(val);
        public static implicit operator EnumValue<T>(T? val) => new EnumValue<T>(val);
        /// <summary>
        /// A null wrapper converts to null instead of throwing.
        /// </summary>
        public static implicit operator T?(EnumValue<T> val) => val?.Value;

        public string DisplayName { get; private set; }
        public string Name => DisplayName;
        public T? Value { get; set; }

        public static EnumValue<T> Default() => new EnumValue<T>(null);
    }


    public static class EnumEX
    {
        /// <summary>
        /// Finds the member by the value's name. A value that is not a single named member, such as
        /// an undefined number or combined flags, matches no member, and First then throws
        /// InvalidOperationException.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(this Enum enumValue)
                where TAttribute : Attribute
        {
            return enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttribute<TAttribute>();
        }

        /// <summary>
        /// Tries the Display attribute's Name first, falling back to the member name if that Name
        /// is null. Without a Display attribute it uses the Description, then the member name. For
        /// example, a member with only [Description("Open")] shows "Open".
        /// </summary>
        public static string Display(this Enum enumValue)
        {
            if (enumValue is null)
                return string.Empty;

            var displayAttribute = enumValue.GetAttribute<DisplayAttribute>();
            if (displayAttribute is not null)
                return displayAttribute?.Name ?? enumValue.ToString();

            var descriptionAttribute = enumValue.GetAttribute<DescriptionAttribute>();
            return descriptionAttribute?.Description ?? enumValue.ToString();
        }
    }

    /// <summary>
    /// Subclasses fix T. The list is built once in the constructor, and every enumeration reads
    /// that cached list.
    /// </summary>
    public abstract class EnumList<T> : IEnumerable
    {
        private bool _isNullable;
        private List<T> list;

        public EnumList() =>
                UpdateList();

        public IEnumerator GetEnumerator() =>
             list.GetEnumerator();


        private void UpdateList()
        {
            list = EnumHelper.GetValues<T>().ToList();
        }
    }

    /// <summary>
    /// Uses the same caching as EnumList but yields EnumValue wrappers that carry display names.
    /// </summary>
    public abstract class AutoEnumList<T> : IEnumerable<EnumValue<T>>
        where T : struct, Enum
    {
        private bool _isNullable;
        private List<EnumValue<T>> list;

        public AutoEnumList() =>
                UpdateList();

        public IEnumerator<EnumValue<T>> GetEnumerator() =>
             list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void UpdateList()
        {
            list = EnumHelper.GetDisplayAndValues<T>().ToList();
        }
    }

    /// <summary>
    /// Uses the same caching but yields the caller's EnumValue subclass T, created through
    /// EnumHelper.at.
    /// </summary>
    public abstract class EnumItemList<T, K> : IEnumerable<T>
        where T : EnumValue<K>
        where K : struct, Enum
    {
        private bool _isNullable;
        private List<T> list;

        public EnumItemList() =>
                UpdateList();

        public IEnumerator<T> GetEnumerator() =>
             list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void UpdateList()
        {
            list = EnumHelper.GetDisplayAndValues<T, K>().ToList();
        }
    }
}
