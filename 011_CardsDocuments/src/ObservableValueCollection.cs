/*
 * Observable collection that can carry a parent document and property name, and exposes the
 * parent's Id and deserializing state. The parameterless constructor leaves the parent null, so Id
 * is null and IsDeserializing false until SetParentDoc is called. Setting Id throws
 * NotSupportedException. Inserts, removals and clears pass each affected item to
 * AddCollectionChanged. ClearItems and RemoveItem read the items before the base call drops them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class ObservableValueCollection<T> : ObservableCollection<T>
{
	IDocument _parentDoc;
	string property;

	public ObservableValueCollection(IDocument parent, string prop)
	{
		_parentDoc = parent;
		property = prop;
	}

	public ObservableValueCollection()
	{
	}

	public IDocument GetParentDoc()
	{
		return _parentDoc;
	}
	public void SetParentDoc(IDocument value)
	{
		_parentDoc = value;
	}
	[JsonIgnore]
	public string Id { get => _parentDoc?.Id; set => throw new NotSupportedException(); }
	[JsonIgnore]
	public bool IsDeserializing => _parentDoc?.IsDeserializing ?? false;

	protected override void ClearItems()
	{
		var oldItems = this.ToList();

		base.ClearItems();

		foreach (var item in oldItems)
		{
			AddCollectionChanged(CollectionChangeAction.Remove, item);
		}

	}


	protected override void InsertItem(int index, T item)
	{


		base.InsertItem(index, item);
		AddCollectionChanged(CollectionChangeAction.Add, item);

	}

	protected override void RemoveItem(int index)
	{

		var oldItem = this[index];

		base.RemoveItem(index);

		AddCollectionChanged(CollectionChangeAction.Remove, oldItem);

	}

	void AddCollectionChanged(CollectionChangeAction action, T value)
	{
	}

	[OnDeserializing]
	private void OnDeserializingMethod(StreamingContext context)
	{
	}
}
