/*
 * Holds the pieces used to map source keys onto object properties during imports.
 * PropertyMappingInfo describes a target property with a display text, the property name, an
 * optional auto-match term and, in the two-argument form, a typed setter. PropertyMapping<T> pairs
 * such an info with the chosen source key, and the non-generic PropertyMapping pairs a key with a
 * property name.
 */
using System.Data.SqlTypes;
using System.Security.Cryptography.X509Certificates;
using Calteto.Documents;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

public class PropertyMapping<T> : PropertyChangedBase
{
    private PropertyMappingInfo<T> _property;
    private string _mapKey;

    public PropertyMapping(PropertyMappingInfo<T> property)
    {
        _property = property;
    }
    /// <summary>
    /// Used when only the source key is known; the target info is assigned later through Property.
    /// </summary>
    public PropertyMapping(string mapkey)
    {
        _mapKey = mapkey;
    }

    public PropertyMapping() { }

    public string MapKey
    {
        get { return _mapKey; }
        set { Set(ref _mapKey, value); }
    }

    public PropertyMappingInfo<T> Property
    {
        get { return _property; }
        set { Set(ref _property, value); }
    }



}

public class PropertyMapping : PropertyChangedBase
{
    private string _key;
    private string _value;

    public PropertyMapping(string key, string property)
    {

        _key = key;
        _value = property;

    }
    public PropertyMapping(string key)
    {
        _key = key;
    }
    public PropertyMapping() { }


    public string Key
    {
        get { return _key; }
        set { Set(ref _key, value); }
    }

    public string Property
    {
        get { return _value; }
        set { Set(ref _value, value); }
    }




}




public class PropertyMappingInfo<T> : PropertyChangedBase
{

    protected string _desc;
    protected string _prop;
    protected string _automatchterm;

    public PropertyMappingInfo(string description, string property, string? automatchterm = null)
    {
        _desc = description;
        _prop = property;
        _automatchterm = automatchterm;
    }


    public string? AutoMatchTerm
    {
        get { return _automatchterm; }
        set { Set(ref _automatchterm, value); }
    }


    public string Description
    {
        get { return _desc; }
        set { Set(ref _desc, value); }
    }

    public string Property
    {
        get { return _prop; }
        set { Set(ref _prop, value); }
    }

    /// <summary>
    /// The base form has no setter and returns null; only PropertyMappingInfo&lt;T, V&gt; can
    /// supply one.
    /// </summary>
    internal virtual Action<T, object>? GetSetMethod()
    {
        return null;

    }



}

public class PropertyMappingInfo<T, V> : PropertyMappingInfo<T>
{
    private Action<T, V>? _setProperty;
    public PropertyMappingInfo(string description, string property, string? automatchterm = null, Action<T, V>? set = null) : base(description, property, automatchterm)
    {
        _setProperty = set;
    }

    public Action<T, V>? SetProperty
    {
        get { return _setProperty; }
        set { Set(ref _setProperty, value); }
    }

    internal override Action<T, object>? GetSetMethod()
    {
        if (SetProperty == null)
        {
            return null;
        }
        // Wraps the typed setter so callers can pass object values. Null becomes default(V), which
        // is 0 for a decimal V and null for a string, and a value of another type throws
        // InvalidCastException from the cast.
        return (t, v) => SetProperty(t, v == null ? default(V) : (V)v);
    }
}
