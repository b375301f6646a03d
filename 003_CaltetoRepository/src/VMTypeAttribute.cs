using System;
using System.Linq;

namespace Calteto.Repository;

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class VMTypeAttribute : Attribute
{
	public VMTypeAttribute(Type vmType)
	{
		VMType = vmType;
	}

	public Type VMType { get; }
}

// Generic version to make usage easier at compile time.
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class VMTypeAttribute<T> : VMTypeAttribute where T : IDocumentVM
{
	public VMTypeAttribute() : base(typeof(T))
	{
	}
}

// Helper extension to read VMTypeAttribute or fallback on naming convention.
public static class VMTypeAttributeExtensions
{
	public static Type? GetVMType(this IDocument doc)
	{
		// An attribute on the class or a base class takes precedence over the naming convention.
		var attr = doc.GetType().GetCustomAttributes(typeof(VMTypeAttribute), inherit: true).OfType<VMTypeAttribute>().FirstOrDefault();
		if (attr != null) return attr.VMType;

		// fallback: look for a VM type in the same namespace or by searching loaded assemblies for "<DocName>VM"
		var docType = doc.GetType();
		// For example, Acme.Docs.Invoice looks up Acme.Docs.InvoiceVM. The search tries the
		// document's own assembly first, then every loaded assembly in load order, and returns
		// null if nothing matches.
		var vmTypeName = string.IsNullOrWhiteSpace(docType.Namespace) ? $"{docType.Name}VM" : $"{docType.Namespace}.{docType.Name}VM";
		return docType.Assembly.GetType(vmTypeName)
			?? AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(vmTypeName, throwOnError: false, ignoreCase: false))
				.FirstOrDefault(t => t != null);
	}
}
