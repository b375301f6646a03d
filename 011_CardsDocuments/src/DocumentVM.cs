/*
 * Wraps a document of type T as a view model. Each IDocument member in the region below forwards
 * straight to the wrapped document held by the base class, so the view model keeps no state of its
 * own for them. On top of that it adds ordering by Id and display text. The constraint on T
 * requires change-notification support from every wrapped document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents;

public class DocumentVM<T> : BaseVM<T>, IDocumentVM where T : IDocument, INotifyPropertyChanging, INotifyPropertyChanged
{

	public DocumentVM(T doc, ILocator loc) : base(doc, loc)
	{

	}
	public DocumentVM(ILocator loc) : base(loc)
	{
	}

	#region IDocumentVM



	
	/// <summary>
	/// Compares by the string Id. When this Id is null the result is 0, so a view model without an
	/// Id ranks equal to any object. Dynamic objects have their Id looked up at runtime. Any other
	/// object is compared by its ToString text.
	/// </summary>
	public virtual int CompareTo(object obj)
	{
		if (obj is IDocumentBase)
			return (Id?.CompareTo((obj as IDocumentBase).Id) ?? 0);
		else if (obj is DynamicObject)
			return Id?.CompareTo(((dynamic)obj).Id) ?? 0;
		else
			return Id?.CompareTo(obj.ToString()) ?? 0;
	}

	/// <summary>
	/// Defaults to the runtime type name; FullDisplayDescription falls back to this value unless
	/// overridden.
	/// </summary>
	public virtual string DisplayDescription { get => GetType().Name; }

	public virtual string FullDisplayDescription { get => DisplayDescription; }


	/// <summary>
	/// A document that is not a T is ignored without error, and the base keeps whatever document it
	/// already had.
	/// </summary>
	public void SetDocument(IDocument document)
	{
		if (document is T t)
			base.SetDocument(t);
	}




	#endregion IDocumentVM

	#region IDocument

	public string docType => doc.docType;

	/// <summary>
	/// Reads and writes go straight to the document, so the ordering in CompareTo follows the
	/// document's Id.
	/// </summary>
	public override string Id { get => doc.Id; set => doc.Id = value; }
	public bool IsDeserializing => doc.IsDeserializing;

	public IEnumerable<string> Repositories => doc.Repositories;

	public bool IsMapping => doc.IsMapping;

	public bool? IsNew { get => doc.IsNew; set => doc.IsNew = value; }

	public void AcceptChanges()
	{
		doc.AcceptChanges();
	}

	public void AddRepository(string repid)
	{
		doc.AddRepository(repid);
	}

	public IObservable<DocumentChange> Changes()
	{
		return doc.Changes();
	}

	public void ClearRepositories()
	{
		doc.ClearRepositories();
	}

	public IEnumerable<DocumentChange> CurrentChanges()
	{
		return doc.CurrentChanges();
	}

	public void DisableTracking()
	{
		doc.DisableTracking();
	}

	public void EnableTracking()
	{
		doc.EnableTracking();
	}

	public void EndMapping()
	{
		doc.EndMapping();
	}

	public IEnumerable<ISubDocument> GetMySubDocuments()
	{
		return doc.GetMySubDocuments();
	}

	public bool HasChanges()
	{
		return doc.HasChanges();
	}

	public void ProcessChange(string property, object oldValue, object newValue, DocumentChangeAction action, int index)
	{
		doc.ProcessChange(property, oldValue, newValue, action, index);
	}

	public void RemoveRepository(string repid)
	{
		doc.RemoveRepository(repid);
	}

	public void RequestSave(string property)
	{
		doc.RequestSave(property);
	}

	public void StartMapping()
	{
		doc.StartMapping();
	}
	#endregion IDocument

}
