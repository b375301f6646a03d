/*
 * Reflection-style view of a property: name, declaring and value types, visibility, read and write
 * ability, getting and setting a value on an object, and attribute lookup by type or by listing
 * them all.
 */
using System;
using System.Collections.Generic;

namespace Calteto.Repository
{
    public interface IPropertyInfo 
    {
        public object FastGetValue(object obj);
        public IEnumerable<object> GetCustomAttributes();
        public void SetValue(object obj, object value);
        public string Name { get; }
        public bool IsPublic { get; }
        public Type DeclaringType { get; }
        public Type PropertyType { get; }
        public bool CanWrite { get; }
        public bool CanRead { get; }
        public T GetCustomAttribute<T>() where T : Attribute;
        public bool AttributeDefined(Type attributeType);
    }
}
