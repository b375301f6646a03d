/*
 * Resolves member access on the wrapper at run time by finding a property of that name on the
 * wrapped object. An unknown name returns false, so the runtime binder raises its usual error.
 */
using System;
using System.Dynamic;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Wraps an instance of T in a dynamic object that exposes its properties by name
/// </summary>
public class WrapperVM<T> : DynamicObject
{
    private T doc;
    public WrapperVM(T doc)
    {
        if (doc == null) { throw new ArgumentNullException(nameof(doc)); }
        this.doc = doc;
    }
    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
        var p = doc.Property(binder.Name);
        if (p != null)
        {
            result = doc.GetProperty(binder.Name);
            return true;
        }
        result = null;
        return false;
    }
    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
        var p = doc.Property(binder.Name);
        // A null value is refused, so a property can't be set to null through this wrapper.
        if (p != null && value != null)
        {
            p.Set(value);
            return true;
        }
        return false;
    }
}
