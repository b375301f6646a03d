using System;
using System.Text.Json;

namespace Calteto.Repository
{
    /// <summary>
    /// Copies objects
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Returns a copy of a given object.
        /// </summary>
        public static T Clone<T>(T obj) where T : class
        {
            if (obj == null)
                return null;

            // Deserializing into an interface type is not possible, so the runtime type is used.
            if (typeof(T).IsInterface)
                return Clone(obj, obj.GetType()) as T;

            // The copy goes through System.Text.Json with default options, so only members that
            // serializer handles are kept, and the type comes from T, not the runtime type.
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj));
        }

        /// <summary>
        /// Returns a copy of a given object using the given type.
        /// </summary>
        public static object Clone(object obj, Type doctype)
        {
            if (obj == null)
                return null;
            return JsonSerializer.Deserialize(JsonSerializer.Serialize(obj, doctype), doctype);
        }

        /// <summary>
        /// Returns a copy of a given object by trying to determine the type using obj.GetType()
        /// </summary>
        public static object Clone(object obj)
        {
            if (obj == null)
                return null;
            // Serialize(object) writes the runtime type's members, so derived data survives the
            // copy.
            return JsonSerializer.Deserialize(JsonSerializer.Serialize(obj), obj.GetType());
        }
        /// <summary>
        /// Transforms object of type T to a copy of object of type K.
        /// </summary>
        public static K Transform<T,K>(T obj)
        {
            if (obj == null)
                return default;
            // Properties are matched by JSON name, and those K lacks are dropped.
            return JsonSerializer.Deserialize<K>(JsonSerializer.Serialize(obj));
        }
    }
}
