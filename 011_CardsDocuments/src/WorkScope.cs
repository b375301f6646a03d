/*
 * Document type for a work scope record: numbers, a description, template and privacy flags, start
 * dates, a completion state, a creator, tags, attachments and an importance value. Every setter
 * passes through the base document's Set, or SetCollection for Attachments, with the property name
 * given explicitly. Attachments are excluded from serialization while Tags are not. SearchWords
 * derives its terms from the two numbers, the description and the creator's display name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [CardsAuth(RoleTypes.Jobs)]
    [SyncGroup("WorkScopes", true)]
    public class WorkScope : GDocument, IWorkScope, ISearchWords
    {
        /// <summary>
        /// Adds nothing beyond the base constructor.
        /// </summary>
        public WorkScope()
            : base()
        {
        }

        /// <summary>
        /// SearchWords reads this backing field directly.
        /// </summary>
        private string number;
        /// <summary>
        /// the work order reference number assigned to the CoWorkScope.
        /// </summary>
        public string Number
        {
            get
            {
                return number;
            }
            set
            {
                // The name is passed with nameof, so a rename keeps the argument in step with the
                // property.
                Set(ref number, value, nameof(Number));
            }
        }

        private string jobscopenumber;
        /// <summary>
        /// the Job Scope reference number used for ERP integration.
        /// </summary>
        public string JobScopeNumber
        {
            get
            {
                return jobscopenumber;
            }
            set
            {
                Set(ref jobscopenumber, value, nameof(JobScopeNumber));
            }
        }

        private string _description;
        /// <summary>
        /// A detailed description of the work being performed
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                Set(ref _description, value, nameof(Description));
            }
        }

        private bool _istemplate;
        public bool IsTemplate
        {
            get { return _istemplate; }
            set
            {
                Set(ref _istemplate, value, nameof(IsTemplate));
            }
        }

        /// <summary>
        /// A non-nullable DateTime, so a record that never sets it holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        private DateTime _dateCreated;
        /// <summary>
        /// the date associated with the record creation date
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                Set(ref _dateCreated, value, nameof(DateCreated));
            }
        }

        /// <summary>
        /// Nullable, so an unset start date stays null, unlike DateCreated.
        /// </summary>
        private DateTime? _dateStart;
        public DateTime? DateStart 
        { 
            get 
            {
                return _dateStart; 
            }
            set 
            { 
                Set(ref _dateStart, value, nameof(DateStart)); 
            } 
        }

        private DateTime? _shopStart;

        public DateTime? ShopStart
        {
            get 
            {
                return _shopStart;
            }
            set
            {
                Set(ref _shopStart, value, nameof(ShopStart));
            }
        }

        private DateTime? _fieldStart;

        public DateTime? FieldStart
        {
            get
            {
                return _fieldStart;
            }
            set
            {
                Set(ref _fieldStart, value, nameof(FieldStart));
            }
        }

        private string _parentId;
        public string parentId 
        {
            get
            {
                return _parentId;
            }
            set
            {
                Set(ref _parentId, value, nameof(parentId));
            }
        }

        /// <summary>
        /// Completed, CompletedOn and CompletedBy are independent. Setting Completed does not stamp
        /// the date or the user, so each must be set on its own.
        /// </summary>
        private bool completed;
        public bool Completed 
        { 
            get { return completed; }
            set
            {
                Set(ref completed, value, nameof(Completed));
            } 
        }

        private DateTime? completedOn;
        public DateTime? CompletedOn 
        { 
            get { return completedOn; }
            set
            {
                Set(ref completedOn, value, nameof(CompletedOn));
            }
        }

        private UserLink completedBy;
        public UserLink CompletedBy
        {
            get { return completedBy; }
            set
            {
                Set(ref completedBy, value, nameof(CompletedBy));
            }
        }

        private ObservableDocumentCollection<Attachment> _attachments;

        /// <summary>
        /// There is one ignore attribute each for Newtonsoft.Json, System.Text.Json and data
        /// contract serializers, keeping Attachments out of all three serialized forms.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [IgnoreDataMember]
        public ObservableDocumentCollection<Attachment> Attachments
        {
            get { return _attachments; }
            set
            {
                // Uses SetCollection rather than Set, unlike Tags, which also holds a collection
                // but goes through Set.
                SetCollection(ref _attachments, value, nameof(Attachments));
            }
        }

        private UserLink _createdBy;
        /// <summary>
        /// the user that created this CoWorkScope
        /// </summary>
        public UserLink CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                Set(ref _createdBy, value, nameof(CreatedBy));
            }
        }

        private ObservableDocumentCollection<SearchProperty> _tags;

        /// <summary>
        /// search tags are optional adornments to the CoWorkScope that helps with filtering and retrieving the CoWorkScope
        /// </summary>
        public ObservableDocumentCollection<SearchProperty> Tags
        {
            get { return _tags; }
            set
            {
                // Tags carry no ignore attributes, so unlike Attachments they are serialized with
                // the document.
                Set(ref _tags, value, nameof(Tags));
            }
        }

        private double _importance;

        public double Importance
        {
            get
            {
                return _importance;
            }
            set
            {
                Set(ref _importance, value, nameof(Importance));
            }
        }

        private bool _private;

        public bool Private
        {
            get
            {
                return _private;
            }
            set
            {
                Set(ref _private, value, nameof(Private));
            }
        }

    #region SearchWords
        /// <summary>
        /// Recomputed on every read from the current values. The null-conditional passes null to
        /// GetSearchWords when there is no creator. Being declared new, it hides the inherited
        /// SearchWords, so code holding the object as a GDocument reads the base version.
        /// </summary>
        public new string[] SearchWords => this.GetSearchWords(number, jobscopenumber, Description, _createdBy?.DisplayName);
    #endregion

    }
}
