/*
 * Presents one named property of a dynamic view model through IPropertyInfo. Metadata questions go
 * to the IDynamicVMTypeInfo given at construction. Reads and writes go to the object passed in,
 * when it is an IDynamicVM.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calteto.Repository
{
    public class DynamicPropertyInfo : IPropertyInfo
    {
        private string name;
        private IDynamicVMTypeInfo vm;

        public DynamicPropertyInfo(string name, IDynamicVMTypeInfo vm)
        {
            this.vm = vm;
            this.name = name;
        }

        public string Name => name;

        public bool IsPublic => true;

        /// <summary>
        /// This is the runtime type of the type-info object, not of the view model.
        /// </summary>
        public Type DeclaringType => vm.GetType();

        public Type PropertyType => vm.PropertyType(name);

        public bool CanWrite => vm.CanWrite(name);

        public bool CanRead => vm.CanRead(name);

        public bool AttributeDefined(Type attributeType) => vm.AttributeDefined(attributeType, name);

        public object FastGetValue(object obj)
        {
            // Returns null when obj is not an IDynamicVM or the lookup reports failure.
            if (obj is IDynamicVM o && o.FastGetValue(name, out object val))
            {
                return val;
            }

            return default;
        }

        public T GetCustomAttribute<T>() where T : Attribute => vm.GetCustomAttribute<T>(name);

        public IEnumerable<object> GetCustomAttributes() => vm.GetCustomAttributes(name);

        public void SetValue(object obj, object value)
        {
            // Other objects are ignored, and FastSetValue's result is discarded.
            if (obj is IDynamicVM o)
            {
                o.FastSetValue(name, value);
            }
        }
    }

}
