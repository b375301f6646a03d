/*
 * Base for top-level documents, combining identity and creator fields with a per-property error
 * dictionary that serves both IDataErrorInfo and INotifyDataErrorInfo. SetAsNew resets a document
 * for a first save and stamps the creating user. RequestSave forwards change requests to
 * saveNeeded unless the property is unknown or ignored. Subclasses create their collections by
 * overriding InitCollections, which the constructor calls.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;


namespace Cards.Documents
{
    public abstract class TDocument : BaseDocument, INotifyPropertyChanged, IMainDocument, IDataErrorInfo, INotifyDataErrorInfo
    {
        // Backing fields of the Glue and Attachments collections that subclasses declare.
        protected ObservableDocumentCollection<Glue> _glue;
        protected ObservableDocumentCollection<Attachment> _attachments;

        public TDocument()
        {

            // This is a virtual call from the constructor. An override runs before the subclass
            // constructor body, so it can rely on field initializers but not on constructor
            // arguments.
            InitCollections();
        }

        private string _companyId=string.Empty;
        [JsonPropertyName("_rid")]
        public virtual string ResourceId { get; set; } = string.Empty;

        [JsonPropertyName("_self")]
        public string SelfLink { get; set; } = string.Empty;

        public virtual string CompanyId
        {
            get => _companyId;
            set => Set(ref _companyId, value);
        }

        public override bool? IsNew { get; set; }

        /// <summary>
        /// With a null user, CompanyId becomes null while createdBy and createdById become empty
        /// strings.
        /// </summary>
        public void SetAsNew(user? u)
        {
            SetBaseAsNew();
            CompanyId = u?.CompanyId;
            createdBy = u?.Email ?? string.Empty;
            createdById = u?.Id ?? string.Empty;
            SelfLink = string.Empty;
            ClearRepositories();
        }
        public void SetAsNew(ILocator loc) => SetAsNew(IDocumentAutoLocatorEX.GetUser(loc));

        Dictionary<string, string> _errors = new Dictionary<string, string>();
        string _createdBy = string.Empty;

        [JsonPropertyName("createdBy")]
        public string createdBy
        {
            get => _createdBy;
            set => Set(ref _createdBy, value);
        }

        string _createdById = string.Empty;

        public string createdById
        {
            get => _createdById;
            set => Set(ref _createdById, value);
        }

        protected virtual void InitCollections() { }

        /// <summary>
        /// Builds a query predicate on docType from the short type name, so
        /// TypeExpression&lt;Foo&gt;() yields t =&gt; t.docType == "Foo". Because the namespace is
        /// not included, same-named classes match alike.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<T, bool>> TypeExpression<T>() where T : TDocument
        {
            var name = typeof(T).Name;
            return t => t.docType == name;
        }

        [JsonIgnore]
        public string Error => GetErrorsString();

        /// <summary>
        /// Joins the entries as key, dash and message, one per line: errors for Name and Age give
        /// "Name - required", a newline, then "Age - too low". No errors give an empty string.
        /// </summary>
        string GetErrorsString()
        {
            IEnumerable<string> descriptions = Errors.Select(c => c.Key + " - " + c.Value);
            return string.Join("\n", descriptions);
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        [JsonIgnore]
        public IDictionary<string, string> Errors => _errors;

        /// <summary>
        /// ErrorsChanged is raised on every call, whether or not the stored message changed.
        /// </summary>
        public void SetError(string property, string error)
        {
            _errors.SafeAdd(property, error);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
        }

        public void ClearError(string property)
        {
            _errors.SafeRemove(property);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
        }

        public void ClearErrors()
        {
            // Iterates over a copy because ClearError removes entries from _errors, which would
            // break enumeration of the live dictionary. One ErrorsChanged event fires per cleared
            // property.
            foreach (var e in _errors.ToList())
            {
                ClearError(e.Key);
            }
        }

        [JsonIgnore]
        public bool HasErrors => _errors.Count > 0;


        [JsonIgnore]
        public virtual string DisplayDescription => this.GetType().Name;

        [JsonIgnore]
        public virtual string FullDisplayDescription => DisplayDescription;

        [JsonIgnore]
        public bool IsChanged => HasChanges();

        [IndexerName("ErrorItems")]
        public string this[string property] => this.Errors.SafeGet(property);

        public override void RequestSave(string property)
        {
            try
            {
                base.RequestSave(property);
                var p = this.Property(property);
                // Returns when the property is not found (null) or is marked Ignore, so only a
                // known, non-ignored property reaches saveNeeded. Any exception is sent to the
                // error service and swallowed.
                if (p?.Ignore != false)
                    return;
                saveNeeded.OnNext((this, property));
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current?.SendAsync(ex);
            }
        }

        public IEnumerable GetErrors(string? propertyName)
        {

            // Yields at most one message, the one stored for the property. An unknown property
            // gives an empty sequence.
            if(_errors.SafeGet(propertyName) is { } e)
                return new[] { e };

            return Enumerable.Empty<string>();
        }

        string IDataErrorInfo.this[string columnName] => this[columnName];
    }
}
