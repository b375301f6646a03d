using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
	/// <summary>
	/// State and constructors of the collection. The parent, repositories and change records live
	/// here; the document fields come from the parent document, whose assignments are ignored.
	/// </summary>
	public partial class ObservableDocumentCollection<T>
	{
		private ParentInfo _parentInfo;
		private readonly List<string> _repositories = new();
		private readonly ChangeTracker docChanges = new();
		private bool _trackChanges = true;

		public ObservableDocumentCollection()
		{
		}

		public ObservableDocumentCollection(IEnumerable<T> items) : base(items)
		{
			foreach (var item in this)
				WatchItem(item);
		}

		public ObservableDocumentCollection(IDocument parent, string prop = null, string watchProp = null)
		{
			SetParentDoc(parent, prop, watchProp);
		}

		public ObservableDocumentCollection(IDocument parent, string prop, IEnumerable<T> items) : this(items)
		{
			SetParentDoc(parent, prop);
		}

		[JsonIgnore] public bool IsMapping { get; private set; }
		[JsonIgnore] public bool NeedsSaving { get; private set; }

		[JsonIgnore] public bool? IsNew { get => _parentInfo?.Parent?.IsNew; set { } }
		[JsonIgnore] public DateTime? createdOn { get => _parentInfo?.Parent?.createdOn; set { } }
		[JsonIgnore] public DateTime timestamp { get => _parentInfo?.Parent?.timestamp ?? default; set { } }
	}
}
