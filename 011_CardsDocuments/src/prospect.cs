/*
 * Defines a prospect document: a named party with a nickname, an abbreviation, active, customer
 * and vendor flags, an address, communications and contacts. Setting name or nickname hands
 * NameChanged to Set, which raises a change for displayname. Contacts can be looked up by id or
 * added, and a contact created here gets a new id.
 */
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;

namespace Cards.Documents
{
    public class prospect : TDocument, IProspect
    {
        private ObservableDocumentCollection<communication> _communications;
        private ObservableDocumentCollection<contact> _contacts;
        public const string Prospect_Address = "Prospect_Address";
        public const string Prospect_Communications = "Prospect_Communications";
        public const string Prospect_Contacts = "Prospect_Contacts";
        private address _address;
        private string _name;
        private string _nickname;
        private string abbreviation1;
        private bool isActive;
        private bool isCustomer;
        private bool isVendor;

        public prospect() : base()
        {
            // New prospects start active with an empty name rather than null, and with an address
            // and empty collections tied to this document.
            _name = "";
            this.isActive = true;
            _address = new address(this, "Address");
            _communications = new ObservableDocumentCollection<communication>(this, nameof(communications));
            _contacts = new ObservableDocumentCollection<contact>(this, nameof(Contacts));
        }

        public virtual bool IsCustomer
        {
            get => isCustomer;
            set { Set<bool>(ref isCustomer,value);}
        }

        public virtual bool IsVendor
        {
            get => isVendor;
            set { Set<bool>(ref isVendor,value);}
        }


        public address Address { get => _address; set { Set(ref _address, value); } }
        /// <summary>
        /// First contact with a matching Id, or null when none matches or the collection is null.
        /// </summary>
        public contact Contact(string id) => _contacts?.FirstOrDefault(c => c.Id == id);


        public ObservableDocumentCollection<communication> communications { get => _communications; 
            set { SetCollection(ref _communications,value); } }

        public ObservableDocumentCollection<contact> Contacts { get => _contacts; set { SetCollection(ref _contacts, value); } }
        public bool IsActive { get => isActive; set { Set(ref isActive, value); } }

        public string name { get => _name;
            set
            {
                Set(ref _name, value, NameChanged);
            } }
        public string nickname { get => _nickname; set
            {
                Set(ref _nickname, value, NameChanged);

            } }
        public string abbreviation { get => abbreviation1; set {Set(ref abbreviation1,value); } }

        void NameChanged(string arg1, object arg2)
        {
            RaisePropertyChanged(nameof(displayname));
        }

        public string displayname
        {
            // Shows the nickname when IsEmpty says it is not empty, and the name otherwise.
            get => !_nickname.IsEmpty() ? _nickname : _name;
        }

        public void AddContact(contact c = null)
        {
            // Without an argument, a new contact with a new id is created. A contact passed in is
            // added as is, keeping its own id.
            if (c == null)
            {
                c = new contact();
                c.SetNewId();
            }
            Contacts.Add(c);
        }

        public string GetEmail()
        {
            // Null when the collection is null or holds no EMAIL entry.
            return communications?.Where(c => c.type == communicationType.EMAIL).Select(c => c.value).FirstOrDefault();
        }

        public bool HasEmail()
        {
            if (communications == null) return false;
            if (communications.Any(c => c.type == communicationType.EMAIL)) return true;
            return false;
        }

        public override string ToString()
        {
            // Returns the name as stored, never the nickname.
            return name;
        }
    }
}
