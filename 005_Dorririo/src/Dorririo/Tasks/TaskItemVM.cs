/*
 * Wraps a task document for WPF binding. Its properties read and write the wrapped document
 * directly, and a handler subscribed in the constructor re-raises the document's change
 * notifications under the same names, adding NotCompleted whenever Completed changes. Attachments
 * are exposed as a set of AttachmentVM wrappers built once, on first access, from the document's
 * attachment collection; adding, removing or refreshing raises Attachments so bindings re-read it.
 * Marking a task complete stamps the completion time and user on the document, and clearing it
 * erases them. AttachmentVM wraps one attachment and can copy its image to the clipboard as a
 * bitmap.
 */
using Cards.Comms.Entities;
using Cards.Documents;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using DorriRio.Tools;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Tasks
{
    public class TaskItemVM : DataVMBase<TaskItem>, IHaveAttachmentsVM, IDocumentWrapper
    {
        public TaskItemVM(TaskItem item, IRepository rep) : base(item, rep)
        {
            // Setters in this class raise nothing themselves, so bound views learn of changes only
            // through this subscription.
            item.WeakPropertyChanged(Item_PropertyChanged);
        }

        public IHaveAttachments GetAttachmentDoc()
        {
            return Item;
        }
        /// <summary>
        /// Names not listed here are ignored; a new document property needs its own branch to reach
        /// bindings.
        /// </summary>
        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AssignedTo")
            {
                RaisePropertyChanged("AssignedTo");
            }
            else if (e.PropertyName == "CreatedBy")
            {
                RaisePropertyChanged("CreatedBy");
            }
            else if (e.PropertyName == "Completed")
            {
                // NotCompleted is computed from Completed and has no document notification of its
                // own, so it is raised here too.
                RaisePropertyChanged("Completed");
                RaisePropertyChanged("NotCompleted");
            }
            else if (e.PropertyName == "DateDue")
            {
                RaisePropertyChanged("DateDue");
            }
            else if (e.PropertyName == "Description")
            {
                RaisePropertyChanged("Description");
            }
            else if (e.PropertyName == "CompletedOn")
            {
                RaisePropertyChanged("CompletedOn");
            }
            else if (e.PropertyName == "Attachments")
            {
                RaisePropertyChanged("Attachments");
            }
            else if (e.PropertyName == "Importance")
            {
                RaisePropertyChanged("Importance");
            }
            else if (e.PropertyName == "Private")
            {
                RaisePropertyChanged("Private");
            }
            else if (e.PropertyName == "Steps")
            {
                RaisePropertyChanged("Steps");
            }
        }

        public void RaiseAttachmentsChanged()
        {
            RaisePropertyChanged("Attachments");
        }

        public void AddAttachmentFromClipboard()
        {
            this.AddNewAttachment(ClipboardExtensions.GetAttachment(), null);
        }

        public void NewAttachment()
        {
            this.AddNewAttachment();
        }
        /// <summary>
        /// A missing attachment gives an IndexOf of -1, and then nothing is removed, but
        /// Attachments is still raised; a null collection does nothing at all.
        /// </summary>
        internal void RemoveAttachment(Attachment a)
        {
            if (_doc.Attachments != null)
            {
                var ind = _doc.Attachments.IndexOf(a);
                if (ind >= 0)
                {
                    _doc.Attachments.RemoveAt(ind);
                }
                RaisePropertyChanged(nameof(Attachments));
            }
        }

        /// <summary>
        /// A null wrapper, or one without an attachment, is ignored.
        /// </summary>
        public void RemoveAttachment(AttachmentVM? avm)
        {
            var a = avm?.Item;
            if (a != null)
                RemoveAttachment(a);
        }

        /// <summary>
        /// Holds the command behind CopyAttachmentCommand, created once on first access and reused
        /// after that.
        /// </summary>
        private ICommand? _addAttachmentCommand;
        public ICommand CopyAttachmentCommand => _addAttachmentCommand ??= new RelayCommandAction(CopyAttachment);

        /// <summary>
        /// Copies only when the selected attachment can be turned into an image; otherwise the
        /// clipboard is left unchanged.
        /// </summary>
        private void CopyAttachment()
        {
            var a = SelectedAttachment;
            if (a != null && a.Item != null)
            {
                var img = a.AsImage();
                if (img != null)
                    System.Windows.Clipboard.SetData(DataFormats.Bitmap, img);
            }
        }


        AttachmentVM? selectedAttachment;
        public AttachmentVM? SelectedAttachment
        {
            get { return selectedAttachment; }
            set { Set(ref selectedAttachment, value); }
        }

        public void AttachmentsRefreshView()
        {
            RaisePropertyChanged(nameof(Attachments));
        }
        public UserLink? AssignedTo
        {
            get
            {
                return _doc.AssignedTo;
            }
            set
            {
                _doc.AssignedTo = value;
            }
        }

        public DateTime DateCreated => _doc.DateCreated;

        public bool Private
        {
            get { return _doc.Private; }
            set { _doc.Private = value; }
        }

        public ObservableDocumentCollection<TaskStep>? Steps => _doc.Steps;

        /// <summary>
        /// Creates the step collection on first use and raises Steps, because the Steps getter
        /// would otherwise keep returning null to bindings.
        /// </summary>
        public void AddStep(TaskStep step)
        {
            if (_doc.Steps == null)
            {
                _doc.Steps = new ObservableDocumentCollection<TaskStep>();
                RaisePropertyChanged("Steps");
            }
            _doc.Steps.Add(step);
        }

        object? IDocumentWrapper.GetDocument()
        {
            return this._doc;
        }

        /// <summary>
        /// Caches the wrapper set so each read of Attachments returns the same instance.
        /// </summary>
        private DocumentSet<AttachmentVM>? _attachments;

        public DocumentSet<AttachmentVM> Attachments
        {
            get
            {
                return _attachments ??= GetAttchments();
            }
        }

        /// <summary>
        /// Makes sure the document has a collection to wrap, so the set is never built from null;
        /// each Attachment gets an AttachmentVM that shares this view model's repository.
        /// </summary>
        private DocumentSet<AttachmentVM> GetAttchments()
        {
            if (_doc.Attachments == null)
            {
                _doc.Attachments = new ObservableDocumentCollection<Attachment>();
            }
            return _doc.Attachments.Transform(a => new AttachmentVM(a, Repository));
        }

        public string? Description
        {
            get { return _doc.Description; }
            set { _doc.Description = value; }
        }

        public bool NotCompleted => !Completed; //Solely for bidings so you don't need to have a converter to negate the 

        /// <summary>
        /// The setter acts only when the value differs. Setting true records the current time and
        /// casts the current user to UserLink; setting false clears both fields.
        /// </summary>
        public bool Completed
        {
            get
            {
                return _doc.Completed;
            }
            set
            {
                if (_doc.Completed != value)
                {
                    _doc.Completed = value;
                    if (_doc.Completed)
                    {
                        _doc.CompletedOn = DateTime.Now;
                        _doc.CompletedBy = (UserLink)AutoLocator.Current.CurrentUser();
                    }
                    else
                    {
                        _doc.CompletedOn = null;
                        _doc.CompletedBy = null;
                    }
                }
            }
        }

        public DateTime? DateDue
        {
            get
            {
                return _doc.DateDue;
            }
            set
            {
                _doc.DateDue = value;
            }
        }

        public DateTime? CompletedOn => _doc.CompletedOn;

        /// <summary>
        /// Reads the display name straight from the document's CreatedBy link.
        /// </summary>
        public string? CreatedBy => _doc.CreatedBy.DisplayName;

        public double Importance
        {
            get
            {
                return _doc.Importance;
            }
            set
            {
                _doc.Importance = value;
            }
        }
    }

    public partial class AttachmentVM : DynamicVMBase<Attachment>
    {
        public AttachmentVM(Attachment a, IRepository? rep) : base(a, rep) { }

        /// <summary>
        /// True only when data is present and non-empty, so a zero-length array counts as not
        /// loaded.
        /// </summary>
        public bool DataLoaded => _doc.Data != null && _doc.Data.Length > 0;

        public Attachment Item => _doc;

        /// <summary>
        /// The RelayCommand attribute makes the toolkit's source generator expose this method as
        /// CopyAttachmentCommand.
        /// </summary>
        [RelayCommand]
        void CopyAttachment()
        {
            var a = this;
            if (a != null && a.Item != null)
            {
                var img = a.AsImage();
                if (img != null)
                    System.Windows.Clipboard.SetData(System.Windows.DataFormats.Bitmap, img);
            }
        }


        /// <summary>
        /// Builds a new ByteAttachment from the current data and type on every read.
        /// </summary>
        public ByteAttachment Bytes => new ByteAttachment(_doc.Data, _doc.AttachmentType);
    }


}
