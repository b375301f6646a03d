/*
 * Extension helpers over DocumentSet that reopen its change stream with Connect and either project
 * it into another DocumentSet or watch one property of its items. The two Finalize methods take a
 * snapshot of the current items and then dispose the set, so the set must not be used after either
 * call.
 */
using Calteto.Services;
using Calteto.Tools;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System;

namespace Calteto.Repository;

using DynamicData;
using DynamicData.Binding;

public static class DocumentSetExtensions
{
    public static IObservable<PropertyValue<T, TVal>> WhenPropertyChanged2<T, TVal>(this DocumentSet<T> dset, Expression<Func<T, TVal>> property)
    where T: INotifyPropertyChanged, IHaveId => 
    dset.Connect().WhenPropertyChanged(property); // versus WhenAnyPropertyChanged

	public static DocumentSet<K> Transform<T, K>(this DocumentSet<T> dset, Func<T, K> transform) 
	where T : IHaveId
	where K: class, IHaveId => 
	dset.Connect().Transform(transform).DocumentSet();

	public static DocumentSet<K> Transform<T, K>(this DocumentSet<T> dset) 
	where T : IHaveId
	where K: class, IHaveId => 
	dset.Connect().Transform<K>().DocumentSet();

    public static DocumentSet<K> VMTransform<T, K>(this DocumentSet<T> dset, ILocator loc) 
	where T : IDocument 
	where K : class, IDocumentVM => 
	dset.Connect().Transform(t => loc.ResolveVM(t) as K).NotNull().DocumentSet();

	public static IReadOnlyList<T> FinalizeReadOnly<T> (this DocumentSet<T> dset) 
	where T : IHaveId
	{
		// A null set yields an empty list instead of throwing.
		if (dset == null)
			return new List<T>().AsReadOnly();
		// The snapshot is taken before Dispose because the items are read from the set itself.
		var output = dset.ToList().AsReadOnly();
		dset.Dispose();
		return output;
	}
	
	public static IList<T> FinalizeList<T> (this DocumentSet<T> dset) where T : IHaveId
	{
		if (dset == null)
			return new List<T>();
		var output = dset.ToList();
		dset.Dispose();
		return output;
	}
}
