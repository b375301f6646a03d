/*
 * Models a document nested inside a parent document or a parent collection, so it has no
 * collection of its own. It remembers its parent and the parent property holding it, and
 * RequestSave forwards each change upward as a path so the parent can save it. It also keeps a
 * per-property error dictionary, exposed through IDataErrorInfo for validation binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cards.Documents;
using Calteto.Login;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Documents
{
    /// <summary>
    /// There is no collection name.  It can be nested in a collection.
    /// </summary>
    public class SubDocument : BaseDocument, ISubDocument, IDataErrorInfo, IDataErrorActions
    {
        private string _parentProp;
        private IDocument _parentDoc;
        private string? _watchProp;

        Dictionary<string, string> _errors = new();

        public SubDocument()
            : base()
        {
            // Runs the subclass hook before any parent is set, because the parent-taking
            // constructor chains through this one.
            InitCollections();
        }

        public SubDocument(IDocument parent, string property)
            : this()
        {
            SetParentDoc(parent, property);
        }

        protected virtual void InitCollections()
        {
        }

       


        // We need to have the parent to save changes
        // Since it is generic we need the property and action to save
        [JsonIgnore]
        public ParentInfo ParentInfo
        {
            get
            {
                // Built anew on each read from the current fields; JsonIgnore keeps the parent
                // link out of serialized output.
                return new ParentInfo(_parentDoc, _parentProp, _watchProp); ;
            }
        }


        public IDocument? GetParentDoc()
        {
            return _parentDoc;
        }
        [JsonIgnore]
        public string ParentProperty
        {
            get
            {
                return _parentProp;
            }
        }



        public void SetError(string property, string error)
        {
            _errors.SafeAdd(property, error);
        }

        public void ClearError(string property)
        {
            _errors.SafeRemove(property);
        }

        public void ClearErrors()
        {
            _errors.Clear();
        }


        [JsonIgnore]
        public bool HasErrors
        {
            get
            {
                return _errors.Count > 0;
            }
        }

        [JsonIgnore]
        public string? Error
        {
            get
            {
                return GetErrorsString();
            }
        }

        /// <summary>
        /// Joins errors as "property - message" lines separated by "\n", e.g. Name with Required
        /// gives "Name - Required"; with no errors the result is an empty string.
        /// </summary>
        string? GetErrorsString()
        {
            IEnumerable<string> list = Errors.Select(c => c.Key + " - " + c.Value);
            return String.Join("\n", list);
        }
        [JsonIgnore]
        public IDictionary<string, string?> Errors
        {
            // Returns the live dictionary, so changes made through it affect HasErrors and Error.
            get { return _errors; }
        }

        [IndexerName("ErrorItems")]
        public string? this[string property]
        {
            get { return _errors.SafeGet(property); }
        }

        public void SetParentDoc(IDocument value, string prop, string? watchProp = null)
        {
            // A sub-document gets an Id when first attached if it has none.
            if (Id.IsEmpty())
                this.SetNewId();

            _parentProp = prop;
            _parentDoc = value;
            _watchProp = watchProp;


        }

        internal override void RaisePropertyChanged([CallerMemberName] string property = null)
        {
            base.RaisePropertyChanged(property);
        }

        /// <summary>
        /// The callback runs only when the value actually changed, and receives the property name
        /// and the stored value.
        /// </summary>
        protected bool Set<T>(ref T field, T value, Action<string, T> success, [CallerMemberName] string property = null)
        {
            if (base.Set(ref field, value, property))
            {
                success(property, field);
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void RequestSave(string property)
        {
            try
            {
                base.RequestSave(property);
                var p = this.Property(property);
                // Properties unknown to the metadata lookup, or marked Ignore, are not forwarded
                // to the parent.
                if (p == null || p.Ignore) return;

                var parent = this.GetParentDoc();
                var prop = this.ParentProperty;
                if (parent is IDocumentCollection col)
                {
                    // Inside a collection the path names this item's position: ParentProperty
                    // "Lines", index 2 and property "Qty" give "Lines[2].Qty"; otherwise the path
                    // is like "Address.City".
                    int idx = ((IList)col).IndexOf(this);
                    parent?.RequestSave($"{prop}[{idx}].{property}");
                }
                else
                {
                    parent?.RequestSave(prop + "." + property);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to the current error service, if one is set, and is not
                // rethrown.
                ErrorServiceFactory.Current?.SendAsync(new Exception("Property " + property + " does not exist in " + this.GetType().Name, ex));
            }
        }


        #region IDataErrorInfo
        /// <summary>
        /// Explicit IDataErrorInfo indexer delegating to the ErrorItems indexer.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get { return this[columnName]; }
        }
        #endregion

    
    }
}
