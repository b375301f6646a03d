/*
 * Backs a searchable editor of business records. On construction it loads businesses through a
 * service into the repository. It exposes them sorted by name, both as a full set and as a view
 * filtered by SearchText. Each SearchText change pushes a name predicate through a subject that
 * feeds the filtered view. Selecting a Prospect enables or disables editing and resets the contact
 * selection, and the add and remove methods edit the selected record's contacts and communications
 * in place. Subclasses choose BusinessType, which decides the edit right, the flag set on new
 * records and which records are loaded.
 */
using Cards.Documents;
using Cards.Services;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Jobs
{
    public abstract class ProspectEditorViewModelBase : CardsViewModelBase
    {
        protected readonly BusinessFunctionService _prospectService;
        /// <summary>
        /// A plain Subject replays nothing, so a predicate pushed before LoadAll subscribes the
        /// filtered view would be lost; this is why LoadAll sets SearchText only after building
        /// ProspectsView.
        /// </summary>
        private Subject<Func<prospect, bool>> ofilter = new Subject<Func<prospect,bool>>();
        public ProspectEditorViewModelBase(BusinessFunctionService service, ILocator loc) : base(loc) 
        {
            _disabledCount = 1; // disable by default
            _prospectService = service;
            Busy(LoadAll);
        }

        private string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set 
            {
                Set(ref _searchText, value, SearchTextChanged);
            }
        }

        void UpdateFilter(Func<prospect, bool> filter)
        {
            ofilter.OnNext(filter);
        }
        /// <summary>
        /// An empty search pushes a match-all predicate. Otherwise names are matched as substrings
        /// ignoring case, so "ac" keeps "Acme".
        /// </summary>
        void SearchTextChanged(string prop, string value)
        {
            if (value.IsEmpty())
                UpdateFilter(p => true);
            else UpdateFilter(p => p.name.ContainsEX(value, StringComparison.InvariantCultureIgnoreCase));
        }

        public virtual string SearchWatermark => "Enter Name to Search";

        /// <summary>
        /// Creates a business for the current user's company with an empty address and flags it as
        /// customer or vendor by BusinessType, setting neither flag for any other type. It stores
        /// the business in the repository, then selects it, which enables editing through the
        /// Prospect setter.
        /// </summary>
        public void Add()
        {
            var prospect = new business();
            prospect.SetAsNew(Locator.Current.CurrentUser());
            prospect.SetNewId();
            prospect.CompanyId = CompanyId();
            prospect.Address = new address();
            if (BusinessType == BusinessType.Customer)
                prospect.IsCustomer = true;
            else if (BusinessType == BusinessType.Vendor)
                prospect.IsVendor = true;
            Repository.StoreNew(prospect);
            Prospect = prospect;
        }

        protected override void BusyChanged()
        {
            base.BusyChanged();
            RaisePropertyChanged(nameof(IsEnabled));
        }
        protected virtual BusinessType BusinessType => BusinessType.Vendor;
        /// <summary>
        /// Customer needs the Customers right and Vendor the Vendors right; any other type accepts
        /// either of the two.
        /// </summary>
        protected override bool CanEdit => BusinessType == BusinessType.Customer ? IsEditAuthorized("Customers") :
            (BusinessType == BusinessType.Vendor ? IsEditAuthorized("Vendors") : IsEditAuthorized("Customers") || IsEditAuthorized("Vendors"));

        /// <summary>
        /// Order matters here. The sorted sets are built and the filtered view is subscribed to
        /// ofilter before the cache loads run. The empty SearchText at the end differs from the
        /// initial null and pushes the first predicate into the view.
        /// </summary>
        async Task LoadAll()
        {
            Repository.AcceptGlobalAddedItems<business>(v => true);
            await _prospectService.Initializing;
            var comparer = new ProspectNameComparer<business>();
            // Prospects is the unfiltered set, while ProspectsView holds the same businesses
            // passed through the search predicate. Both are ordered by ProspectNameComparer, and
            // the constraint on that comparer makes each business a prospect.
            Prospects = Repository.DocumentSet(comparer);
            var results = Repository.Connect<business>().Filter(ofilter, true).SortDocumentSet(comparer);
            ProspectsView = results;

            // The cache load follows BusinessType: vendors, customers, or every business for any
            // other type.
            if (this.BusinessType == BusinessType.Vendor)
                await _prospectService.LoadVendorsIntoCache();
            else if (this.BusinessType == BusinessType.Customer)
                await _prospectService.LoadCustomersIntoCache();
            else
                await _prospectService.LoadAllIntoCache();
            SearchText = "";
        }

        DocumentSet<business> _prospectsView;
        public DocumentSet<business> ProspectsView
        {
            get { return _prospectsView; }
            private set { Set(ref _prospectsView, value); }
        }

        DocumentSet<business> _prospects;
        public DocumentSet<business> Prospects
        {
            get { return _prospects; }
            private set { Set(ref _prospects, value); }
        }

        business _currentProspect;
        public business Prospect
        {
            get { return _currentProspect; }
            // A null record disables the editor and any other record force-enables it. The contact
            // selection is cleared and CurrentContacts is re-raised, since that list is computed
            // from the selected record. Exceptions go to Locator.SendError rather than back to
            // whoever set the value.
            set 
            {
                try
                {
                    Set(ref _currentProspect, value);
                    if (_currentProspect == null)
                        Disable();
                    else ForceEnable();
                    CurrentContact = null;
                    RaisePropertyChanged(nameof(CurrentContacts));
                }
                catch(Exception exc)
                {
                    Locator.SendError(exc);
                }
            }
        }

        private contact _currentContact;

        public contact CurrentContact
        {
            get { return _currentContact; }
            set 
            {
                // Clears the selected contact communication only when the contact actually
                // changes, so a communication of the previous contact does not stay selected.
                if(Set(ref _currentContact, value))
                {
                    SelctedContactCommunication = null;
                }
            }
        }

        private communication _selectedContactCommunication;

        public communication SelctedContactCommunication
        {
            get { return _selectedContactCommunication; }
            set { Set(ref _selectedContactCommunication, value); }
        }

        private communication _selectedCommunication;

        /// <summary>
        /// Selects among the business's own communications, separate from the contact's list used
        /// by SelctedContactCommunication.
        /// </summary>
        public communication SelctedCommunication
        {
            get { return _selectedCommunication; }
            set { Set(ref _selectedCommunication, value); }
        }

       public void AddContactCommunication()
        {
            var cont = CurrentContact;
            if (cont != null)
                cont.communications.Add(new communication());
        }

        /// <summary>
        /// Removes the selected communication only if it still belongs to CurrentContact; otherwise
        /// nothing changes.
        /// </summary>
        public void RemoveContactCommunications()
        {
            var cont = CurrentContact;
            if(cont != null)
            {
                var c = _selectedContactCommunication;
                if (c != null && cont.communications.Contains(c)) 
                    cont.communications.Remove(c);
            }
        }
        public void AddCommunication()
        {
            var ap = Prospect;
            if (ap != null)
                ap.communications.Add(new communication());
        }

        /// <summary>
        /// A new contact gets an id but no name, and CurrentContacts is re-raised so bound lists
        /// refresh.
        /// </summary>
        public void AddContact()
        {
            var ap = Prospect;
            if (ap != null)
            {
                var cont = new contact();
                cont.SetNewId();
                ap.Contacts.Add(cont);
                RaisePropertyChanged(nameof(CurrentContacts));
            }
        }

        public void RemoveContact()
        {
            var ap = Prospect;
            if (ap != null)
            {
                var cont = CurrentContact;
                if (cont != null && ap.Contacts.Contains(cont))
                    ap.Contacts.Remove(cont);
                RaisePropertyChanged(nameof(CurrentContacts));
            }
        }


        private string contactFilter;

        public string ContactFilter
        {
            get { return contactFilter; }
            set 
            {
                Set(ref contactFilter, value, ContactFilterUpdated);

            }
        }

        private void ContactFilterUpdated(string prop, string value)
        {
            RaisePropertyChanged(nameof(CurrentContacts));
        }

        /// <summary>
        /// Recomputed on every read from the selected Prospect, and an empty array is returned when
        /// none is selected. An empty ContactFilter returns every contact; otherwise the result
        /// holds contacts whose name contains the filter ignoring case, plus blank-named ones, so a
        /// fresh contact from AddContact stays visible. Bindings learn of changes only through the
        /// explicit RaisePropertyChanged calls.
        /// </summary>
        public IEnumerable<contact> CurrentContacts
        {
            get {
                var ap = Prospect;
                if (ap != null)
                {
                    if (ContactFilter.IsEmpty())
                        return ap.Contacts;
                    return ap.Contacts.Where(c => c.name.ContainsEX(ContactFilter, StringComparison.InvariantCultureIgnoreCase) || c.name.IsNullOrWhiteSpace());
                }
                else return Array.Empty<contact>();
            }
        }
        public void RemoveContactCommunication()
        {
            var selected = this.SelctedContactCommunication;
            var cont = this.CurrentContact;
            if (cont != null && selected != null && cont.communications.Contains(selected))
                    cont.communications.Remove(selected);
        }

        /// <summary>
        /// Removes the selected business communication only when a business is selected and the
        /// communication is in its list.
        /// </summary>
        public void RemoveCommunication()
        {
            var selected = this.SelctedCommunication;
            var ap = this.Prospect;
            if (ap != null && selected != null && ap.communications.Contains(selected))
                    ap.communications.Remove(selected);
        }
    }
    /// <summary>
    /// Adapts a delegate to IComparer; with a null delegate every pair compares equal.
    /// </summary>
    public class DocumentComparer<T>: IComparer<T> where T: TDocument
    {
        Func<T, T, int> _func;
        public DocumentComparer(Func<T, T, int> func)
        {
            _func = func;
        }
        public int Compare(T x, T y)
        {
            return _func?.Invoke(x, y) ?? 0;
        }
    }

    public class ProspectNameComparer<T>: DocumentComparer<T> where T: prospect
    {
        public ProspectNameComparer(): base(func)
        {
        }
        /// <summary>
        /// Nulls sort first, then records whose name IsEmpty reports as empty, then the rest by
        /// string.CompareTo, which uses the current culture. For example, a null record precedes
        /// one with an empty name, which precedes "Acme".
        /// </summary>
        static Func<T, T, int> func = (p1, p2) =>
        {
            if (p1 == null && p2 == null)
                return 0;
            if (p1 == null)
                return -1;
            if (p2 == null)
                return 1;
            if (p1.name.IsEmpty() && p2.name.IsEmpty())
                return 0;
            if (p1.name.IsEmpty())
                return -1;
            if (p2.name.IsEmpty())
                return 1;
            return p1.name.CompareTo(p2.name);
        };
    }
}
