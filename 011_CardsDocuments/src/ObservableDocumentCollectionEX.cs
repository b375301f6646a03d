using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using Calteto.Repository;

namespace Cards.Documents;

public static class ObservableDocumentCollectionEX
{
	public static IObservable<IChangeSet<T>> Observe<T>(this ObservableDocumentCollection<T> col)  where T : class, ISubDocument
	{
		if (col is null)
			return null;

		return ((ObservableCollection<T>)col).ToObservableChangeSet();
	}


	public static ObservableDocumentCollection<T> ToDocumentCollection<T>(this IEnumerable<T> col)
		where T : class, ISubDocument
	{
		if (col is null)
			return new ObservableDocumentCollection<T>();

		return new ObservableDocumentCollection<T>(col);
	}


	public static ObservableDocumentCollection<T> Clone<T>(this ObservableDocumentCollection<T> col) where T : class, ISubDocument
	{
		if (col is null)
			return new ObservableDocumentCollection<T>();

		// Each item goes through the single-item Clone, which calls ObjectCopier.Clone.
		var cols = col.Select(i => i.Clone<T>()).ToList();
		
		return new ObservableDocumentCollection<T>(cols);
	}

	public static T Clone<T>(this T item) where T : class, ISubDocument
	{
		return ObjectCopier.Clone(item);
	}

	public static DocumentSet<TDest> Transform<T, TDest>(this ObservableDocumentCollection<T> col, Func<T, TDest> trans) 
		where T : class, ISubDocument
	{
		if (col is null)
			return null;

		return IRepositoryEX.DocumentSet(col.Observe().AutoRefresh().Transform(trans));
	}


	public static DocumentSet<T> DocumentSet<T>(this ObservableDocumentCollection<T> col)
		where T : class, ISubDocument
	{
		if (col is null)
			return null;
		return IRepositoryEX.DocumentSet(col.Observe().AutoRefresh());
	}

	public static DocumentSet<T> ToDocumentSet<T>(this ObservableDocumentCollection<T> col)
		where T : class, ISubDocument
	{
		if (col is null)
			return null;
		return IRepositoryEX.DocumentSet(col.Observe().AutoRefresh());
	}
}
