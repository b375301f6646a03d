/*
 * Wraps one property of an object, taken from either a reflected PropertyInfo or any IPropertyInfo
 * such as a dictionary entry. It classifies the property's type: nullability, collection shapes,
 * document kinds, and whether change tracking ignores it. Get and Set go through the
 * IPropertyInfo. Get falls back to the type's default value, and Set skips values of a type that
 * cannot be assigned. Other helpers build empty or default values and turn text input into
 * decimal, double, int or DateTime.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository;

public class Property
{
    private readonly object _doc;
    private readonly IPropertyInfo _prop;

    private IErrorService _errors;

    /// <summary>
    /// Only this constructor takes the error service from ErrorServiceFactory.Current. The
    /// IPropertyInfo constructor leaves _errors null, so Get then reports nothing.
    /// </summary>
    public Property(object doc, PropertyInfo prop)
    {
        _doc = doc;
        _prop = new PropertyInfoWrapper(prop);
        _errors = ErrorServiceFactory.Current;
    }

    public bool IsPublic => _prop.IsPublic;

    public Property(object doc, IPropertyInfo prop)
    {
        _doc = doc;
        _prop = prop;
    }

    public object Object => _doc;


    public bool HasDefaultConstructor => PropertyType.GetConstructor(Type.EmptyTypes) != null;

    public virtual object Get()
    {
        try
        {
            // With no owner object the result is null even for value-type properties, unlike the
            // default value returned after an exception.
            if (_doc == null)
                return null;
            return _prop.FastGetValue(_doc);
        }
        catch (Exception e)
        {
            _errors?.SendAsync(e);
        }

        // Reached only after an exception. It returns 0 for an int property and null for reference
        // or Nullable<T> properties.
        return DefaultValue();
    }

    public IEnumerable<object> CustomAttributes => _prop.GetCustomAttributes();

    public virtual void Set(object val)
    {
        try
        {
            if (_prop.CanWrite)
            {
                // Null is written as is. A non-null value is written only when its type is
                // assignable to the property, so a boxed int is silently ignored for a decimal
                // property because no conversion is tried. Exceptions are swallowed.
                if (val == null)
                    _prop.SetValue(_doc, val);
                else if (PropertyType.IsAssignableFrom(val.GetType()))
                    _prop.SetValue(_doc, val);
            }
        }
        catch (Exception e)
        {
            e.ToString();
        }
    }

    /// <summary>
    /// Without a DisplayNameAttribute this falls back to the type name, not the property name, for
    /// example "String".
    /// </summary>
    public string DisplayName =>
        _prop.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? PropertyType.Name;

    /// <summary>
    /// Value types other than Nullable&lt;T&gt; are never reported as nullable here.
    /// </summary>
    public bool IsNullable =>
        PropertyType.IsClass || PropertyType.IsInterface || Nullable.GetUnderlyingType(PropertyType) != null;

    public string Name => _prop.Name;

    public Type PropertyType => _prop.PropertyType;

    public bool IsCollectionChange => typeof(System.Collections.Specialized.INotifyCollectionChanged)
        .IsAssignableFrom(PropertyType);


    /// <summary>
    /// string is excluded even though it implements IEnumerable, so text properties are not treated
    /// as collections.
    /// </summary>
    public bool IsEnumerable =>
        PropertyType == typeof(string)
            ? false
            : typeof(System.Collections.IEnumerable)
                .IsAssignableFrom(PropertyType);

    public bool IsArray => PropertyType == typeof(string)
        ? false
        : PropertyType.IsArray;

    /// <summary>
    /// PropertyType is appended because GetInterfaces on a property declared as
    /// IEnumerable&lt;T&gt; does not list that interface itself.
    /// </summary>
    public bool IsEnumerableT => PropertyType == typeof(string)
        ? false
        : PropertyType.GetInterfaces().Append(PropertyType)
            .Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));

    public bool IsEnumerableOf<T>() =>
        PropertyType == typeof(string) ? false : typeof(IEnumerable<T>).IsAssignableFrom(PropertyType);

    public bool IsDictionaryOf<K, T>() => typeof(IDictionary<K, T>).IsAssignableFrom(PropertyType);

    public bool IsDocument => typeof(IMainDocument).IsAssignableFrom(PropertyType);

    public bool IsSubDocument => typeof(ISubDocument).IsAssignableFrom(PropertyType);

    public bool IsSubDocumentEnumerable => IsEnumerableOf<ISubDocument>();

    public bool IsReadonly => _prop.CanRead && !_prop.CanWrite;

    public bool CanWrite => _prop.CanWrite;

    public bool IsList => typeof(System.Collections.IList).IsAssignableFrom(PropertyType);

    public bool IsListOf<T>() => typeof(IList<T>).IsAssignableFrom(PropertyType);

    public bool IsCollection =>
        Is<System.Collections.ICollection>();

    public bool IsString => Is<string>();

    /// <summary>
    /// typeof(decimal?).IsAssignableFrom also accepts plain decimal, so both decimal and decimal?
    /// properties match, and likewise for the double, int and DateTime checks.
    /// </summary>
    public bool IsDecimal => Is<decimal?>();

    public bool IsDouble => Is<double?>();

    public bool IsInt => Is<int?>();

    public bool IsDate => Is<DateTime?>();

    private bool Is<T>() => typeof(T).IsAssignableFrom(PropertyType);

    public object Convert(string value)
    {
        if (IsString)
            return value;

        // An empty string gives the default value, so "" yields 0 for int but null for int?,
        // because Activator.CreateInstance on a Nullable type returns null.
        if (value.IsEmpty())
            return DefaultValue();

        // NumberStyles.Any accepts currency symbols, thousands separators and parentheses. If
        // DefaultThreadCurrentCulture is unset it is null, and parsing then uses the current
        // culture.
        if (IsDecimal && decimal.TryParse(value,
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var
                    dec))
            return dec;

        if (IsDouble && double.TryParse(value,
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var
                    dd))
            return dd;

        // Int and date parsing always use the current culture. Text that fails to parse gives the
        // default, for example "abc" yields 0 for an int property.
        if (IsInt && int.TryParse(value, out var i))
            return i;

        if (IsDate && DateTime.TryParse(value, out var d))
            return d;

        return DefaultValue();
    }

    public bool IsInterface => PropertyType.IsInterface;


    /// <summary>
    /// A null source becomes an empty list. Nothing is written unless the property is enumerable
    /// and writable.
    /// </summary>
    internal void SetEnumerable<D>(IEnumerable<D>? sitems)
    {
        List<D> items;
        if (sitems == null)
            items = new List<D>();
        else
            items = sitems.ToList();

        if (IsEnumerable && CanWrite)
        {
            // An interface-typed property such as IEnumerable<D> receives a List<D> directly.
            if (IsInterface)
            {
                Set(items.ToList());
            }
            else
            {
                // A concrete type must have a parameterless constructor. It is filled through
                // ICollection<D> or IList, or else replaced by a List<D>, and Set then drops it if
                // its type is not assignable.
                var o = Activator.CreateInstance(_prop.PropertyType);
                if (o is ICollection<D> obj)
                    foreach (var item in items)
                        obj.Add(item);
                else if (o is System.Collections.IList oobj)
                    foreach (var item in items)
                        oobj.Add(item);
                else if (o is System.Collections.IEnumerable)
                    o = items.ToList();

                Set(o);
            }
        }
    }

    public bool IsCollectionOf<T>() => typeof(ICollection<T>).IsAssignableFrom(PropertyType);

    public bool IsDocumentCollection()
    {
        try
        {
            // The first generic argument must be an IDocument. A type with several generic
            // arguments makes MakeGenericType throw, which is reported and gives false.
            if (!PropertyType.IsGenericType)
                return false;
            if (!typeof(IDocument).IsAssignableFrom(PropertyType.GenericTypeArguments[0]))
                return false;
            var t = typeof(IDocumentCollection<>).MakeGenericType(PropertyType.GenericTypeArguments);
            return t.IsAssignableFrom(PropertyType);
        }
        catch (Exception e)
        {
            _errors.SendAsync(e);
        }

        return false;
    }


    public WatchAttribute GetWatchAttribute() => _prop.GetCustomAttribute<WatchAttribute>();

    public string WatchProperty => GetWatchAttribute()?.WatchProperty;

    public object Empty()
    {
        try
        {
            // An array property such as T[] passes IsEnumerableT but has no generic arguments, so
            // MakeGenericMethod fails and the method returns null after reporting the error.
            if (IsEnumerableT)
            {
                var type = FirstGenericType;
                return typeof(Enumerable).GetMethod("Empty", BindingFlags.Public | BindingFlags.Static)
                    .MakeGenericMethod(new Type[] { type })
                    .Invoke(null, null);
            }

            return null;
        }
        catch (Exception e)
        {
            _errors.SendAsync(e);
        }

        return null;
    }

    public object EmptyList()
    {
        // Requires a generic property type. With none, FirstGenericType is null and this call
        // throws.
        return Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] { FirstGenericType }));
    }

    public Type FirstGenericType => PropertyType.GetGenericArguments().FirstOrDefault();

    public object DefaultEnumerable(params object[] args)
    {
        // Optional binding lets (parent, name) reach a constructor with further optional parameters.
        return Activator.CreateInstance(PropertyType, BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance | BindingFlags.OptionalParamBinding, null, args, null);
    }


    public object DefaultArray()
    {
        // Only meaningful for array properties, because GetElementType is null for other types.
        // Creates a zero-length array.
        return Array.CreateInstance(PropertyType.GetElementType(), 0);
    }

    public object DefaultValue()
    {
        var pt = PropertyType;
        // Reference types give null. Value types give a fresh default, which is null for
        // Nullable<T>.
        if (!pt.IsValueType)
            return null;
        return Activator.CreateInstance(pt);
    }


    public bool Ignore
    {
        get
        {
            if (_prop != null)
            {
                var a1 = _prop.AttributeDefined(typeof(IgnoreChangesAttribute));
                var ji = _prop.GetCustomAttribute<JsonIgnoreAttribute>();
                // A bare [JsonIgnore] counts, because its default Condition is Always, whereas
                // conditions such as WhenWritingNull do not.
                var a2 = ji is { Condition: JsonIgnoreCondition.Always };

                return a1 || a2;
            }

            return false;
        }
    }
}

/// <summary>
/// A marker attribute, read by Ignore, that excludes a property from change tracking.
/// </summary>
public class IgnoreChangesAttribute : Attribute;
