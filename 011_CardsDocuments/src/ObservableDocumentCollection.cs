using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Cards.Services;

using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
	public partial class ObservableDocumentCollection<T> : ObservableCollection<T>, ISubDocument, IDocumentCollection<T>
		where T : class, ISubDocument
	{
		public event ParentInfoChanged ParentInfoChanged;
		protected void RaiseParentInfoChanged(ParentInfo info) => ParentInfoChanged?.Invoke(info);

		public void StartMapping() => IsMapping = true;
		public void EndMapping() => IsMapping = false;

		public IDocument GetParentDoc() => _parentInfo?.Parent;

		public virtual void SetParentDoc(IDocument value, [CallerMemberName] string prop = null, string watchProp = null)
		{
			// Setting the parent replaces the old info and pushes the same parent to every current
			// child, so later inserts and existing items agree.
			_parentInfo = new ParentInfo(value, prop, watchProp);
			RaiseParentInfoChanged(_parentInfo);
			SyncChildParentDocs(value, prop, watchProp);
		}

		private void SyncChildParentDocs(
			IDocument value,
			string prop,
			string watchProp)
		{
			foreach (var child in this)
			{
				if (child is ISubDocument sub)
					sub.SetParentDoc(value, prop, watchProp);
			}
		}

		[JsonIgnore] public ParentInfo ParentInfo => _parentInfo;
		/// <summary>
		/// The parent property, if any; not serialized and not available to consumers.
		/// We don't want the info in the JSON and we don't need it for consuming apps.
		/// </summary>
		[JsonIgnore] public string property
		{
			get => _parentInfo?.Property;
			set
			{
				if (_parentInfo != null)
					_parentInfo.Property = value;
			}
		}
		/// <summary>
		/// The Id of the parent document, if any; not serialized and not available
		/// to consumers
		/// </summary>
		[JsonIgnore] public string Id
		{
			get => _parentInfo?.Parent?.Id;
			// The Id always comes from the parent document; assignments are ignored.
			set { }
		}

		// We don't want to serialize any information about the parent.
		// That would be horribly recursive and crash the app
		[JsonIgnore] public string docType => typeof(List<T>).Name;
		[JsonIgnore] public bool IsDeserializing => _parentInfo?.Parent?.IsDeserializing ?? false;
		/// <summary>
		/// Collections carry no ETag of their own; the value is always empty and assignments are
		/// ignored.
		/// </summary>
		public string ETag { get => string.Empty; set { } }

		/// <summary>
		/// Repossitory Ids that this document uses
		/// </summary>
		[JsonIgnore] public IEnumerable<string> Repositories => _repositories.AsEnumerable();
		/// <summary>
		/// Adds a repository to the list of repositories that this document uses
		/// </summary>
		/// <param name="repositoryId"></param>
		public void AddRepository(string repositoryId) => _repositories.SafeAdd(repositoryId);
		/// <summary>
		/// Removes a repository from the list of repositories that this document uses
		/// </summary>
		/// <param name="repositoryId">The GUID of the repository to remove.</param>
		public void RemoveRepository(string repositoryId) => _repositories.SafeRemove(repositoryId);
		/// <summary>
		/// Clear out the old records
		/// </summary>
		public void ClearRepositories() => _repositories.Clear();


		#region Change Tracking Required Implementations

		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

		public IObservable<DocumentChange> Changes() => docChanges.AsObservable();

		public IEnumerable<DocumentChange> CurrentChanges() => docChanges.CurrentChanges;

		/// <summary>
		/// Process a property change on us.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		public void ProcessChange(
			string property,
			object oldValue,
			object newValue,
			DocumentChangeAction action,
			int index
		)
		{
			// Only collections that also implement IDocument record changes; a plain collection
			// returns here and its changes are dropped.
			var doc = this as IDocument;
			if (doc == null) return;
			var dc = new DocumentChange(
				doc,
				property,
				oldValue,
				newValue,
				action,
				index
			);
			docChanges.Add(dc);
		}

		public void AcceptChanges() => NeedsSaving = false;

		public void DisableTracking() => _trackChanges = false;
		public void EnableTracking() => _trackChanges = true;

		public bool HasChanges() => NeedsSaving;
		#endregion
		#region Implementations for ObservableCollection<ITEM>
		protected override void ClearItems()
		{
			// The items are copied first because base.ClearItems empties the list, and each one
			// must still be reported and unhooked afterwards.
			var l = this.ToList();
			base.ClearItems();
			for (int i = 0; i < l.Count; i++)
			{
				var item = l[i];
				// Unlike RemoveItem, a clear during deserialization asks the parent for no save;
				// the change is still recorded.
				if (!IsDeserializing)
					RequestSave("Remove[*]");
				// Each removed item is reported with its position in the cleared list, so index 0
				// is the item that was first.
				ProcessChange("Remove", item, null, DocumentChangeAction.Remove, i);
				UnWatchItem(item);
			}
		}

		/// <summary>
		/// Allow override to prevent adding.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool CanInsert(T item)
		{
			var id = item?.Id;
			// Items with a null or empty Id are always accepted; an item whose Id is already
			// present is silently skipped, so Insert and Add can leave the count unchanged.
			return string.IsNullOrEmpty(id) ? true : !this.Any(t => t.Id == id);
		}

		protected override void InsertItem(int index, T item)
		{
			if (!CanInsert(item)) return;
			// The child gets the collection's own parent, property and watch property before it
			// joins, so it saves through the same owner document.
			if (item is ISubDocument sub && _parentInfo is not null)
				sub.SetParentDoc(_parentInfo.Parent, _parentInfo.Property, _parentInfo.WatchProperty);
			base.InsertItem(index, item);
			if (!IsDeserializing)
				RequestSave($"Insert[{index}]");
			ProcessChange("Insert", null, item, DocumentChangeAction.Insert, index);
			WatchItem(item);
		}

		private void WatchItem(T item)
		{
			// Items are only watched when they are IDocument, but unwatched as any
			// INotifyPropertyChanged; removing a handler that was never added has no effect.
			if (item is IDocument doc)
				doc.PropertyChanged += ItemPropertyChanged;
		}



		private void UnWatchItem(T item)
		{
			if (item is INotifyPropertyChanged npc)
				npc.PropertyChanged -= ItemPropertyChanged;
		}

		/// <summary>
		/// Process a documents property change
		///  so that our collection reports the change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Item changes are recorded against the collection with no old value and index 0, so
			// the changed item's position is not kept.
			ProcessChange(
				e.PropertyName,
				null,
				sender.GetPropertyValue(e.PropertyName),
				DocumentChangeAction.Property,
				0
			);
		}


		protected override void RemoveItem(int index)
		{
			var item = this[index]; base.RemoveItem(index);
			// A removed child is detached from the parent so it no longer forwards save requests
			// to it.
			if (item is ISubDocument sub)
				sub.SetParentDoc(null, null, null);
			// This path asks for a save even while deserializing, unlike InsertItem and
			// ClearItems.
			RequestSave($"Remove[{index}]");
			this.ProcessChange(
				"Remove",
				item,
				null,
				DocumentChangeAction.Remove,
				index
			);
			UnWatchItem(item);
		}

		#endregion
		/// <summary>
		/// Disable change tracking while deserializing.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserializing]
		void OnDeserializingMethod(StreamingContext context)
		{
			DisableTracking();
		}
		/// <summary>
		/// Accept changes and reenable change tracking after deserialization.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		void OnDeserializedMethod(StreamingContext context)
		{
			// Changes recorded while loading are accepted so a freshly read collection does not
			// report that it needs saving.
			AcceptChanges();
			EnableTracking();
		}

		public IEnumerable<ISubDocument> GetMySubDocuments()
		{
			foreach (var item in this) yield return item;
		}

		/// <summary>
		/// Assumes that the parent is a a document.
		///  Calls RequestSave on the parent, if any.
		/// </summary>
		/// <param name="property"></param>
		public void RequestSave(string property)
		{
			var parent = GetParentDoc();
			if (parent != null)
				parent.RequestSave(_parentInfo.Property + "." + property);
		}
		/// <summary>
		/// Get the additional data for the document.
		/// </summary>
		/// <param name="prop"></param>
		/// <returns></returns>
		public T1 AdditionalData<T1>(string prop)
		{
			return default;
		}
		/// <summary>
		/// Get the additional data for the document as a string.
		/// </summary>
		/// <param name="prop"></param>
		/// <returns></returns>
		public string AdditionalStringData(string prop)
		{
			return string.Empty;
		}

	}
}
