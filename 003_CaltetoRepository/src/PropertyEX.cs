/*
 * Speeds up reflection access to properties by emitting IL getters and setters as DynamicMethods.
 * These are cached per PropertyInfo in lock-guarded dictionaries, so each property is compiled
 * once. IsChanged looks through a document's current changes for one that is not undone and names
 * the property. PropertyInfoWrapper adapts PropertyInfo to IPropertyInfo, and
 * DictionaryPropertyInfo presents a single dictionary key as a property, so the same calling code
 * can read and write dictionary entries.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Calteto.Repository;

public static class PropertyEX
{
    /// <summary>
    /// Only IDocument owners can report changes; any other owner object gives false.
    /// </summary>
    public static bool IsChanged(this Property p)
    {
        if (p.Object is IDocument doc)
            return doc.CurrentChanges().Where(c => !c.Undone && c.Property == p.Name).Any();

        return false;
    }

    /// <summary>
    /// Keyed by PropertyInfo and never cleared, so entries live for the life of the process.
    /// </summary>
    private static readonly Dictionary<PropertyInfo, Func<object, object>> getters = new();

    private static readonly Dictionary<PropertyInfo, Action<object, object>>
        setters = new();

    private static readonly object getterLock = new();
    private static readonly object setterLock = new();

    public static object FastGetValue(this PropertyInfo pi, object obj)
    {
        Func<object, object> d;
        lock (getterLock)
        {
            // The delegate is built and added inside the lock, so two threads asking for the same
            // property cannot both call Add and throw on the duplicate key.
            if (!getters.TryGetValue(pi, out d))
            {
                // The runtime type of the first object passed for this property decides the
                // DynamicMethod owner and whether the struct or the class path is emitted.
                d = CreateGetMethod(obj.GetType(), pi);
                getters.Add(pi, d);
            }
        }

        // The delegate is called outside the lock, so slow property getters do not hold up other
        // threads.
        return d(obj);
    }

    public static void FastSetValue(this PropertyInfo pi, object obj, object val)
    {
        Action<object, object> d;
        lock (setterLock)
        {
            if (!setters.TryGetValue(pi, out d))
            {
                d = CreateSetMethod(obj.GetType(), pi);
                setters.Add(pi, d);
            }
        }

        d(obj, val);
    }

    internal static Func<object, object> CreateGetMethod(Type type, PropertyInfo propertyInfo)
    {
        // The parameterless GetGetMethod returns only a public getter and returns null for a
        // non-public one.
        var getMethod = propertyInfo.GetGetMethod();
        if (getMethod == null)
            return null;

        // Owning the DynamicMethod by the target type, with skipVisibility true, lets the emitted
        // code call accessors that are not visible to this assembly.
        var getter = new DynamicMethod("_cgm",
            typeof(object), new Type[] { typeof(object) },
            type, true);

        var gen = getter.GetILGenerator();
        if (!type.IsClass)
        {
            var theStructArg = gen.DeclareLocal(type);
            // this is required for structures otherwise we are going to work with a copy of the object
            // this "hack" seems to be the easiest way to identify a value type
            gen.Emit(OpCodes.Ldarg_0);
            // Unbox_Any copies the boxed struct into local 0, and Ldloca_S then pushes its
            // address, because a call to a struct member needs a managed pointer as this.
            gen.Emit(OpCodes.Unbox_Any, type);
            gen.Emit(OpCodes.Stloc_0);
            gen.Emit(OpCodes.Ldloca_S, theStructArg);

            gen.EmitCall(OpCodes.Call, getMethod, null);
            // Value-type results are boxed to match the object return type, so an int 5 comes back
            // as a boxed 5.
            if (propertyInfo.PropertyType.IsValueType)
                gen.Emit(OpCodes.Box, propertyInfo.PropertyType);
        }
        else
        {
            if (!getMethod.IsStatic)
            {
                gen.Emit(OpCodes.Ldarg_0);
                // Castclass throws InvalidCastException when the object is not of the property's
                // declaring type.
                gen.Emit(OpCodes.Castclass, propertyInfo.DeclaringType);
                gen.EmitCall(OpCodes.Callvirt, getMethod, null);
            }
            else
            {
                // A static getter takes no instance, so the object argument is not loaded.
                gen.Emit(OpCodes.Call, getMethod);
            }

            if (propertyInfo.PropertyType.IsValueType)
                gen.Emit(OpCodes.Box, propertyInfo.PropertyType);
        }

        gen.Emit(OpCodes.Ret);

        return (Func<object, object>)getter.CreateDelegate(typeof(Func<object, object>));
    }

    internal static Action<object, object> CreateSetMethod(Type type, PropertyInfo propertyInfo)
    {
        // Only a public setter is returned here.
        var setMethod = propertyInfo.GetSetMethod();

        // This overload has no owner type, so the method is hosted anonymously, with restricted
        // skip-visibility set to true.
        var setter = new DynamicMethod("_csm",
            null, new Type[] { typeof(object), typeof(object) },
            true);
        var gen = setter.GetILGenerator();
        if (!type.IsClass)
        {
            var theStructArg = gen.DeclareLocal(type);
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Unbox_Any, type);
            gen.Emit(OpCodes.Stloc_0);
            gen.Emit(OpCodes.Ldloca_S, theStructArg);
            gen.Emit(OpCodes.Ldarg_1);

            // Reference-typed values are cast and value-typed ones are unboxed, so a boxed int
            // sets an int property, but a boxed long throws InvalidCastException.
            if (propertyInfo.PropertyType.IsClass)
                gen.Emit(OpCodes.Castclass, propertyInfo.PropertyType);
            else
                gen.Emit(OpCodes.Unbox_Any, propertyInfo.PropertyType);

            gen.EmitCall(OpCodes.Call, setMethod, null);
        }
        else
        {
            if (!setMethod.IsStatic)
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Castclass, propertyInfo.DeclaringType);
                gen.Emit(OpCodes.Ldarg_1);

                if (propertyInfo.PropertyType.IsClass)
                    gen.Emit(OpCodes.Castclass, propertyInfo.PropertyType);
                else
                    gen.Emit(OpCodes.Unbox_Any, propertyInfo.PropertyType);

                gen.EmitCall(OpCodes.Callvirt, setMethod, null);
            }
            else
            {
                // A static setter loads only the value argument.
                gen.Emit(OpCodes.Ldarg_1);
                if (propertyInfo.PropertyType.IsClass)
                    gen.Emit(OpCodes.Castclass, propertyInfo.PropertyType);
                else
                    gen.Emit(OpCodes.Unbox_Any, propertyInfo.PropertyType);

                gen.Emit(OpCodes.Call, setMethod);
            }
        }

        gen.Emit(OpCodes.Ret);


        return (Action<object, object>)setter.CreateDelegate(typeof(Action<object, object>));
    }
}

// --- wrap PropertyInfo so it implements our interface ---
public class PropertyInfoWrapper : IPropertyInfo
{
    private readonly PropertyInfo info;

    public PropertyInfoWrapper(PropertyInfo pi)
    {
        info = pi;
    }

    /// <summary>
    /// A property counts as public when either of its accessors is public.
    /// </summary>
    public bool IsPublic => info.GetGetMethod() != null || info.GetSetMethod() != null;

    public string Name => info.Name;
    public Type DeclaringType => info.DeclaringType;
    public Type PropertyType => info.PropertyType;
    public bool CanWrite => info.CanWrite;
    public bool CanRead => info.CanRead;

    public bool AttributeDefined(Type attributeType) => info.IsDefined(attributeType);

    /// <summary>
    /// Reads go through the cached IL getter, while SetValue below uses plain reflection.
    /// </summary>
    public object FastGetValue(object obj) => info.FastGetValue(obj);

    public T GetCustomAttribute<T>() where T : Attribute => info.GetCustomAttribute<T>();

    public IEnumerable<object> GetCustomAttributes() => info.GetCustomAttributes();

    public void SetValue(object obj, object value) => info.SetValue(obj, value);

    public static implicit operator PropertyInfo(PropertyInfoWrapper vm)
    {
        return vm.info;
    }

    /// <summary>
    /// Each conversion from a PropertyInfo allocates a new wrapper.
    /// </summary>
    public static implicit operator PropertyInfoWrapper(PropertyInfo info)
    {
        return new PropertyInfoWrapper(info);
    }
}

/// <summary>
/// The name is the key's ToString(). DeclaringType is reported as IDictionary&lt;string, TValue&gt;
/// whatever TKey is.
/// </summary>
public class DictionaryPropertyInfo<TKey, TValue> : IPropertyInfo
{
    private TKey prop;


    public DictionaryPropertyInfo(TKey property)
    {
        prop = property;
    }

    public string Name => prop.ToString();

    public Type DeclaringType => typeof(IDictionary<string, TValue>);

    public Type PropertyType => typeof(TValue);

    public bool CanWrite => true;
    public bool CanRead => true;

    public bool AttributeDefined(Type attributeType) => false;

    public bool IsPublic => true;

    /// <summary>
    /// Returns null when the object is not an IDictionary&lt;TKey, TValue&gt; or the key is absent,
    /// rather than throwing.
    /// </summary>
    public object FastGetValue(object obj)
    {
        var d = obj as IDictionary<TKey, TValue>;
        if (d != null && d.ContainsKey(prop))
            return d[prop];
        return null;
    }

    public T GetCustomAttribute<T>() where T : Attribute => default(T);

    public IEnumerable<object> GetCustomAttributes() => Array.Empty<object>();

    public void SetValue(object obj, object value)
    {
        var d = obj as IDictionary<TKey, TValue>;
        // A value that is not a TValue, including null, is dropped without any write. Otherwise
        // the key and value go to SafeUpsert.
        if (d != null && value is TValue tvalue)
            d.SafeUpsert(prop, tvalue);
    }
}
