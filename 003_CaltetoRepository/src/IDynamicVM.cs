using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace Calteto.Repository
{
    /// <summary>
    /// This is going to be a serializable entity that wraps a IDocument
    /// 
    /// Currently allow each document to not only have a VM, but each document to have multiple VMs pointing to it
    /// </summary>
    public interface IDynamicVM<out T> : IDynamicVM, IComparable where T : IDocument
    {
        /// <summary>
        /// Covariant in T, so a view model of a derived document can be used where one of its base
        /// document type is expected.
        /// </summary>
        T Document { get; }

        
    }

    public interface IDynamicVM : IComparable
    {
        /// <summary>
        /// The base document that the VM is wrapping
        /// </summary>
        object GetDocument();
        IDynamicVMTypeInfo GetTypeInfo();

        /// <summary>
        /// Returns false when the property cannot be read. In that case, value should not be used.
        /// </summary>
        bool FastGetValue(string property, out object value);
        bool FastSetValue(string property, object value);
    }

    public interface IDynamicVMTypeInfo
    {
        bool CanWrite(string property);
        bool CanRead(string property);
        bool AttributeDefined(Type attributeType, string property);
        T GetCustomAttribute<T>(string property) where T : Attribute;
        IEnumerable<object> GetCustomAttributes(string property);

        Type PropertyType(string property);
    }
}
