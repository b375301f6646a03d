/*
 * Wraps any collection object and reads, writes, adds and removes its items by index, using
 * reflection and dynamic dispatch instead of compile-time types. ItemsType works out the element
 * type lazily and caches it, together with capability flags and per-member PropertyInfo lookups.
 * GetListValue reads either an item or one named property of it, optionally through a value
 * converter. SetListValue converts back or parses the incoming value before assigning it. AddNew
 * and RemoveAt first check SupportsAdd and SupportsRemove, which look for matching public methods
 * on the source's runtime type.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace Calteto.UI.Tools;

public class DynamicItemsSource
{
    private readonly object itemsSource;

    /// <summary>
    /// Tri-state caches: null means the answer has not been worked out yet.
    /// </summary>
    private bool? _notifyPropertyChanged;
    private bool? _notifyCollectionChanged;
    private bool? _supportsAdd;
    private bool? _supportsRemove;

    private Type? _itemsType;
    /// <summary>
    /// Only successful lookups are stored, so a member name that does not exist is looked up again
    /// on every call.
    /// </summary>
    private Dictionary<string, PropertyInfo>? _propertyInfos = null;

    public DynamicItemsSource(object ItemsSource)
    {
        itemsSource = ItemsSource;
    }

    public dynamic? ItemBeingAdded { get; private set; }

    /// <summary>
    /// Returns the new item's index, taken from Count() before Add, so appending to a 3-item list
    /// returns 3. Returns null when adding is not supported. ItemBeingAdded holds the item only
    /// while Add runs.
    /// </summary>
    public int? AddNew()
    {
        if (SupportsAdd())
        {
            dynamic source = itemsSource;

            if (source != null)
            {
                dynamic item = Default();
                ItemBeingAdded = item;
                int NewItemIndex = Count();
                source.Add(item);
                ItemBeingAdded = null;
                return NewItemIndex;
            }
        }
        return default;
    }

    public bool SupportsAdd()
    {
        // Computed once: looks for a public Add method whose single parameter is exactly the
        // element type, then caches the answer.
        if (!_supportsAdd.HasValue)
        {
            Type type = itemsSource.GetType();
            Type? itemType = ItemsType();
            //Using this method instead of typeof(IList).IsAssignableFrom(type) because we cannot be absolutely certain that type.Add has its argument type match the enumerable's item type
            if (type.GetMethod("Add", new[] { itemType! }) != null)
                _supportsAdd = true;
            else
                _supportsAdd = false;
        }
        return _supportsAdd.GetValueOrDefault();
    }

    public bool SupportsRemove()
    {
        if (!_supportsRemove.HasValue)
        {
            Type type = itemsSource.GetType();
            ItemsType(); //Just to initialize
            // The only requirement for removal is a public RemoveAt(int) on the source's runtime
            // type.
            if (type.GetMethod("RemoveAt", new[] { typeof(int) }) != null)
                _supportsRemove = true;
            else
                _supportsRemove = false;
        }
        return _supportsRemove.GetValueOrDefault();
    }

    /// <summary>
    /// String is handled separately because it has no parameterless constructor. Other element
    /// types go through GetDefault&lt;T&gt;, built by reflection for the runtime element type: int
    /// gives 0, and a class with a public parameterless constructor gives a new instance.
    /// </summary>
    public dynamic Default()
    {
        Type? type = ItemsType();
        if (type != typeof(string))
            return typeof(DynamicItemsSource).GetMethod("GetDefault")!.MakeGenericMethod(type!).Invoke(null, null)!;

        return "";
    }

    /// <summary>
    /// A non-generic ICollection is answered directly. Any other IEnumerable is enumerated in full
    /// and its elements counted. A source that is not enumerable counts as 0.
    /// </summary>
    public int Count()
    {
        Type type = itemsSource.GetType();
        dynamic source = itemsSource;
        if (typeof(ICollection).IsAssignableFrom(type))
            return ((ICollection)itemsSource).Count;
        else if (type.IsGenericType)
        {
            Type genericType = type.GetGenericTypeDefinition();
            if (genericType == typeof(ICollection<>))
                return source.Count;
        }
        if (typeof(IEnumerable).IsAssignableFrom(type))
        {
            IEnumerator e = ((IEnumerable)itemsSource).GetEnumerator();
            int i = 0;
            while (e.MoveNext())
            {
                i += 1;
            }
            return i;
        }

        return 0;
    }

    private PropertyInfo? UpdatePropertyInfo(string? DataMember)
    {
        Type? type = ItemsType();
        if (type != null && DataMember != null)
            return type.GetProperty(DataMember);

        return null;
    }

    /// <summary>
    /// With no member, the element type is returned only when its TypeCode is not Object (for
    /// example int or string), so complex element types give null. With a member, the property's
    /// type is returned, or null when the property is not found.
    /// </summary>
    public Type? PropertyType(string? dataMember = null)
    {
        if (dataMember == null)
        {
            Type? itemsType = ItemsType();
            if (Type.GetTypeCode(itemsType) != TypeCode.Object)
                return itemsType;
        }
        else
        {
            PropertyInfo? propertyInfo = PropertyInfo(dataMember);
            if (propertyInfo != null)
                return propertyInfo.PropertyType;
        }
        return null;
    }

    internal PropertyInfo? PropertyInfo(string? dataMember)
    {
        if (dataMember == null) return null;
        if (_propertyInfos != null && _propertyInfos.ContainsKey(dataMember))
            return _propertyInfos[dataMember];

        PropertyInfo? propertyInfo = UpdatePropertyInfo(dataMember);
        if (propertyInfo != null)
        {
            if (_propertyInfos == null)
                _propertyInfos = new Dictionary<string, PropertyInfo>();
            _propertyInfos.Add(dataMember, propertyInfo);
        }

        return propertyInfo;
    }

    /// <summary>
    /// Reference types with a public parameterless constructor get a fresh instance. Value types
    /// and all other classes get default(T), i.e. 0 or null.
    /// </summary>
    public static T? GetDefault<T>()
    {
        Type type = typeof(T);
        if (type.IsClass)
        {
            ConstructorInfo? emptyConstructor = type.GetConstructor(new Type[]{});
            if (emptyConstructor != null)
                return (T)emptyConstructor.Invoke(new object[] { });
        }

        return default(T);
    }

    /// <summary>
    /// Resolved once and then cached, and the property-notification flag is set at the same time.
    /// If the source is not enumerable, the value stays null and is recomputed on each call.
    /// </summary>
    public Type? ItemsType()
    {
        object source = itemsSource;
        if (_itemsType == null && source != null)
        {
            UpdateItemsType();
            UpdateNotifyPropertyChanged();
        }
        return _itemsType;
    }

    private void UpdateItemsType()
    {
        Type type = itemsSource.GetType();
        if (typeof(IEnumerable).IsAssignableFrom(type))
        {
            // The first generic argument is used, so List<Person> gives Person. Arrays use their
            // element type. Other enumerables use the runtime type of the first item, or object
            // when empty.
            if (type.IsGenericType)
            {
                Type[] genericArguments = type.GetGenericArguments();
                _itemsType = genericArguments[0];
            }
            else if (type.HasElementType)
                _itemsType = type.GetElementType();
            else
            {
                var e = ((IEnumerable)itemsSource).GetEnumerator();
                if (e.MoveNext())
                    _itemsType = e.Current.GetType();
                else
                    _itemsType = typeof(object);
            }
        }
    }

    private void UpdateNotifyPropertyChanged()
    {
        if (_itemsType == null)
        {
            _notifyPropertyChanged = null;
            return;
        }

        // The test is on the element type, not on the collection.
        if (typeof(INotifyPropertyChanged).IsAssignableFrom(_itemsType))
            _notifyPropertyChanged = true;
        else
            _notifyPropertyChanged = false;
    }

    private void UpdateNotifyCollectionChanged()
    {
        Type? itemType = ItemsType();
        // Checks the element type from ItemsType against INotifyCollectionChanged.
        if (typeof(System.Collections.Specialized.INotifyCollectionChanged).IsAssignableFrom(itemType))
            _notifyCollectionChanged = true;
        else
            _notifyCollectionChanged = false;
    }

    public bool NotifyPropertyChanged
    {
        get
        {
            if (!_notifyPropertyChanged.HasValue)
                UpdateNotifyPropertyChanged();

            return _notifyPropertyChanged.GetValueOrDefault();
        }
    }

    public bool NotifyCollectionChanged
    {
        get
        {
            if (!_notifyCollectionChanged.HasValue)
                UpdateNotifyCollectionChanged();
            return _notifyCollectionChanged.GetValueOrDefault();
        }
    }

    public dynamic? GetListValue(int Index, string? dataMember = null, IValueConverter? Converter = null)
    {
        // A null source or an index outside 0..Count()-1 yields an empty string, not null.
        dynamic? returnValue = "";

        dynamic source = itemsSource;
        if (source == null || (Index < 0 || Index >= Count()))
            return returnValue;

        object? value = null;
        if (dataMember == null)
            value = source[Index];
        else
        {
            PropertyInfo? prop = PropertyInfo(dataMember);
            if (prop != null)
                value = prop.GetValue(source[Index], new object[] { });
        }

        // The converter receives the raw value even when it is null. Without a converter, a null
        // value falls back to Default().
        if (Converter != null)
            returnValue = Converter.Convert(value, null!, null, null!);
        else if (value != null)
            returnValue = value;
        else
            returnValue = Default();

        return returnValue;
    }

    /// <summary>
    /// No bounds check here: an out-of-range index behaves however the source's indexer does.
    /// </summary>
    public dynamic? GetListMember(int Index)
    {
        dynamic source = itemsSource;
        return source[Index];
    }

    public void SetListValue(object value, int Index, string? dataMember = null, IValueConverter? Converter = null)
    {
        dynamic source = itemsSource;
        if (source == null || (Index < 0 || Index >= Count()))
            return;

        object? convertedValue = null;
        bool success = false;

        // With no member and a complex element type this is null, so only a converter or an
        // exact-type match can succeed.
        Type? targetType = PropertyType(dataMember);

        if (Converter != null)
        {
            convertedValue = Converter.ConvertBack(value, targetType!, null, null!);
            success = true;
        }
        else
        {
            // Without a converter, a value is accepted only when its runtime type matches exactly,
            // or when it is a string that Calteto.Parser.TryParse accepts. For example, "42" for
            // an int property is parsed, but a boxed int for a long property is dropped silently.
            if (value.GetType() == targetType)
            {
                convertedValue = value;
                success = true;
            }
            else
            {
                if (value is string s)
                    success = Calteto.Parser.TryParse(
                        targetType,
                        s,
                        out convertedValue);
            }
        }

        if (!success) return;

        // With no member the element itself is replaced through the indexer; otherwise the named
        // property is set on the element.
        if (dataMember == null)
            source[Index] = convertedValue;
        else
        {
            PropertyInfo? prop = PropertyInfo(dataMember);
            if (prop != null)
                prop.SetValue(source[Index], convertedValue, new object[] { });
        }
    }

    public IValueConverter? Converter { get; set; }

    /// <summary>
    /// Returns true as soon as the call is made; the index is not validated here.
    /// </summary>
    public bool RemoveAt(int index)
    {
        if (SupportsRemove())
        {
            dynamic source = itemsSource;
            source.RemoveAt(index);
            return true;
        }
        return false;
    }
}
