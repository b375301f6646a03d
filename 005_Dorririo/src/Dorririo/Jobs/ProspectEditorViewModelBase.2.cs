/*
 * Shared view model for editing prospects of type TProspect. Construction starts LoadAll as busy
 * work. LoadAll waits for the service to initialize, binds a full sorted collection and a
 * search-filtered sorted view to the repository, stores all loaded prospects, and resets
 * SearchText. Selection cascades downward: setting Prospect clears CurrentContact, which clears
 * the selected contact communication. Commands add or remove contacts and communications on
 * whatever is currently selected. ProspectComparer supplies the name ordering used by both
 * collections.
 */
using Autofac;
using Cards.Documents;
using Cards.Services;
using DynamicData;
using DorriRio.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs
{
    public abstract class ProspectEditorViewModelBase<TService, TProspect> : CardsViewModelBase
        where TService : IProspectService<TProspect>
        where TProspect : prospect, new()
    {
        protected readonly TService _prospectService;

        public ProspectEditorViewModelBase(TService service)
        {
            _disabledCount = 1;
            _prospectService = service;
            Busy(LoadAll);

        }

        /// <summary>
        /// Feeds predicates to the DynamicData Filter in LoadAll. The filtered view emits nothing
        /// until the first predicate arrives.
        /// </summary>
        Subject<Func<prospect, bool>> ofilter = new Subject<Func<prospect, bool>>();
        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value, SearchTextChanged);
        }
        void UpdateFilter(Func<prospect, bool> filter)
        {
            ofilter.OnNext(filter);
        }
        /// <summary>
        /// An empty search shows every prospect. Otherwise names are matched case-insensitively
        /// with the invariant culture, so "smi" matches "Smith".
        /// </summary>
        void SearchTextChanged(string prop, string value)
        {
            if (value.IsEmpty())
            {
                UpdateFilter(p => true);
            }
            else
            {
                UpdateFilter(p => p.name.ContainsEX(value, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        public virtual string SearchWatermark { get => "Enter Name to Search"; }



        /// <summary>
        /// The new prospect gets a fresh id, the current company and an empty address. It is stored
        /// as new in the repository, so the connected view picks it up if it passes the current
        /// filter. Selecting it enables the editor and clears the current contact.
        /// </summary>
        public void Add()
        {

            var prospct = new TProspect();
            prospct.SetNewId();
            prospct.CompanyId = CompanyId();
            prospct.Address = new address();


            Repository.StoreNew<TProspect>(prospct);

            Prospect = prospct;
        }

        /// <summary>
        /// IsEnabled is re-raised whenever the busy state changes, so bindings that depend on it
        /// refresh.
        /// </summary>
        protected override void BusyChanged()
        {
            base.BusyChanged();
            RaisePropertyChanged("IsEnabled");
        }
        public ReadOnlyObservableCollection<TProspect> ProspectsView { get => _prospectsView; private set => Set(ref _prospectsView, value); }
        public ReadOnlyObservableCollection<TProspect> Prospects
        {
            get => _prospects;
            private set

            {
                Set(ref _prospects, value);
            }
        }
        private TProspect _currentProspect;
        public TProspect Prospect
        {
            get => _currentProspect;
            set
            {
                // Errors raised while changing selection are reported through
                // AutoLocator.SendError instead of reaching the binding.
                try
                {
                    Set(ref _currentProspect, value);

                    if (_currentProspect == null)
                    {
                        Disable();
                    }
                    else
                    {
                        ForceEnable();
                    }
                    // Cleared on every assignment, even when the same prospect is set again, so no
                    // contact from another prospect stays selected.
                    CurrentContact = null;
                }
                catch (Exception ex)
                {
                    AutoLocator.SendError(ex);
                }
            }
        }
        private async Task LoadAll()
        {
            await _prospectService.Initializing;
            var comparer = new ProspectComparer<TProspect>();
            // Prospects holds the unfiltered set. ProspectsView applies ofilter and the same
            // comparer and is bound into obc.
            Prospects = Repository.DocumentSet<TProspect>(comparer);
            Repository.Connect<TProspect>()
               .Filter(ofilter)
               .Sort(comparer, SortOptimisations.None)
               .Bind(out var obc)
               .Subscribe();
            ProspectsView = obc;

            var items = await _prospectService.LoadAll();
            Repository.StoreItems(items);
            // _searchText starts as null, so assigning "" counts as a change. That fires
            // SearchTextChanged, which pushes the first match-all predicate and fills
            // ProspectsView.
            SearchText = "";
        }









        contact _currentContact;
        private ReadOnlyObservableCollection<TProspect> _prospects;
        private communication _selectedContactCommunication;
        public contact CurrentContact
        {
            get => _currentContact;
            set
            {
                // Only a real contact change clears the selected communication.
                if (Set(ref _currentContact, value))
                {
                    SelctedContactCommunication = null;

                }

            }
        }

        public communication SelctedContactCommunication { get => _selectedContactCommunication; set => Set(ref _selectedContactCommunication, value); }

        public communication SelctedCommunication { get => _selectedCommunication; set => Set(ref _selectedCommunication, value); }

        public void AddContactCommunication()
        {
            var c = CurrentContact;
            if (c != null)
            {
                c.communications.Add(new communication());
            }
        }
        /// <summary>
        /// Removes the selected contact communication from the current contact. Does nothing if
        /// either is missing or the communication is not in that contact's list.
        /// </summary>
        public void RemoveContactCommunications()
        {
            var c = CurrentContact;
            if (c != null)
            {

                var cont = _selectedContactCommunication;
                if (cont != null)
                {
                    if (c.communications.Contains(cont))
                    {
                        c.communications.Remove(cont);
                    }
                }
            }
        }
        public void AddCommunication()
        {
            var p = Prospect;
            if (p != null)
            {
                p.communications.Add(new communication());
            }
        }
        public void AddContact()
        {
            var p = Prospect;
            if (p != null)
            {
                // Contacts get a fresh id before being added. Communications added elsewhere in
                // this class do not.
                var contact = new contact();
                contact.SetNewId();
                p.Contacts.Add(contact);
            }
        }


        /// <summary>
        /// Removes CurrentContact from the selected prospect only if it is in that prospect's
        /// Contacts. CurrentContact itself is left set.
        /// </summary>
        public void RemoveContact()
        {
            var p = Prospect;
            if (p != null)
            {

                var c = CurrentContact;
                if (c != null)
                {
                    if (p.Contacts.Contains(c))
                    {
                        p.Contacts.Remove(c);
                    }


                }
            }
        }


        public void RemoveContactCommunication()
        {
            var c = SelctedContactCommunication;
            var contact = CurrentContact;

            if (c != null && contact != null)
            {
                if (contact.communications.Contains(c))
                {
                    contact.communications.Remove(c);
                }
            }
        }
        /// <summary>
        /// Removes the selected prospect-level communication. Does nothing when no prospect or
        /// communication is selected or the communication is not in the list.
        /// </summary>
        public void RemoveCommunication()
        {
            var c = SelctedCommunication;
            var p = Prospect;

            if (c != null && p != null)
            {
                if (p.communications.Contains(c))
                {
                    p.communications.Remove(c);
                }
            }
        }
        private ReadOnlyObservableCollection<TProspect> _prospectsView;
        private communication _selectedCommunication;
    }



    public class ProspectComparer<T> : DocumentComparer<T>
          where T : prospect
    {
        public ProspectComparer() : base(func)
        {


        }
        /// <summary>
        /// Orders null prospects first, then prospects whose name IsEmpty, then the rest by string
        /// CompareTo on name. For example: null, an empty name, "Acme", "Brown". Two nulls or two
        /// empty names compare as equal.
        /// </summary>
        static Func<T, T, int> func = (p1, p2) =>
        {
            if (p1 != null && p2 != null)
            {
                if (!p1.name.IsEmpty() || !p2.name.IsEmpty())
                {
                    if (!p1.name.IsEmpty() && !p2.name.IsEmpty())
                    {
                        return p1.name.CompareTo(p2.name);
                    }
                    else
                    {
                        return !p1.name.IsEmpty() ? 1 : -1;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return p1 == null && p2 == null ? 0 : p1 != null ? 1 : -1;
            }
        };
    }


}
