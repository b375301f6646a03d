using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Cards.Documents
{
    /// <summary>
    /// Company information for standard labor and overhead rates.
    /// </summary>
    [SyncGroup("Companies", true)]
    public class Company : TDocument
    {
        /// <summary>
        /// Each collection is created with this company as parent under its property name before
        /// defaults are seeded, so the Ensure calls find the fields non-null.
        /// </summary>
        public Company()
        {
            _defaultBiddingRates = new BidRates(this, nameof(DefaultBiddingRates));
            _departments = new ObservableDocumentCollection<CompanyDepartment>(this, nameof(Departments));
            _laborRateSheets = new ObservableDocumentCollection<LaborRateSheet>(this, nameof(LaborRateSheets));
            _jobFolderTemplate = new ObservableDocumentCollection<JobFolderNode>(this, nameof(JobFolderTemplate));
            EnsureDefaultDepartments();
            EnsureDefaultLaborRateSheets();
            EnsureJobFolderTemplate();
        }
        private string _name;
        private string _address;
        private string _address2;
        private string _city;
        private string _state;
        private string _zip;
        private string _phone;
        private string _adminEmail;
        private string _adminUserId;
        private BidRates _defaultBiddingRates;

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Address { get => _address; set => Set(ref _address, value); }
        public string Address2 { get => _address2; set => Set(ref _address2, value); }
        public string City { get => _city; set => Set(ref _city, value); }
        public string State { get => _state; set => Set(ref _state, value); }
        public string Zip { get => _zip; set => Set(ref _zip, value); }
        /// <summary>
        /// Company-level departments users may choose in the job inspector (merged to all accounts).
        /// </summary>
        public ObservableDocumentCollection<CompanyDepartment> Departments { get => _departments; set => SetCollection(ref _departments, value); }

        public void EnsureDefaultDepartments()
        {
            // The field can be null after a setter or deserialization. It is rebuilt with this
            // company as parent, and defaults are added only when the collection is empty.
            if (_departments == null)
                _departments = new ObservableDocumentCollection<CompanyDepartment>(this, nameof(Departments));

            CompanyDepartment.EnsureDefaults(Departments);
        }
        public string Phone { get => _phone; set => Set(ref _phone, value); }

        /// <summary>
        /// The company administrator who is responsible for company wide decisions and account management.
        /// </summary>
        public string AdminEmail { get => _adminEmail; set => Set(ref _adminEmail, value); }

        /// <summary>
        /// The user id of the company admin in Firebase.
        /// </summary>
        public string AdminUserId { get => _adminUserId; set => Set(ref _adminUserId, value); }

        /// <summary>
        /// Any default labor rates the company wants for any future bids. 
        /// Company level default labor rates. If other (labor or materials) rates become fixed this is where they might go
        /// </summary>
        /// <remarks>
        /// rates are for free access and subscription (with insurance) access
        /// rates are a bonus only for advanced access 
        /// </remarks>
        public BidRates DefaultBiddingRates
        {
            get => _defaultBiddingRates;
            set => Set(ref _defaultBiddingRates, value);
        }
		/// <summary>
		/// Merges bidding defaults from another in-memory company snapshot without changing <see cref="Id"/>.
		/// Call only on a document already loaded via <see cref="ICompanyApp.Company"/>; mutate the same instance
		/// (<c>TDocument.Parent</c> must not change). After this runs, persist once: <c>await App.Company.Save()</c>.
		/// </summary>
		/// <remarks>
		/// Do not mutate the live profile instance you are reading from — that breaks parent wiring.
		/// </remarks>
		public void MergeBiddingRatesFrom(Company incoming)
        {
            ArgumentNullException.ThrowIfNull(incoming);

            // Merging from itself would clear the very sheets being read and leave the list empty.
            if (ReferenceEquals(this, incoming))
                return;

            // Sheets are replaced, not merged. Each incoming sheet is added as a detached clone,
            // so it is not bound to the other document. If incoming has no sheets, this list stays
            // empty until EnsureDefaultLaborRateSheets runs.
            _laborRateSheets.Clear();
            foreach (var r in incoming.LaborRateSheets)
                _laborRateSheets.Add(r.CloneDetached());

			// Only rate sheets and bid rates are taken. Name, address, departments and the folder
			// template are left unchanged.
			MergeCopiedBidDefaults(incoming.DefaultBiddingRates);
		}

		/// <summary>
		/// Values are written into the existing DefaultBiddingRates object rather than replacing
		/// it, and only these seven rates are copied.
		/// </summary>
		private void MergeCopiedBidDefaults(BidRates? incoming)
        {
            // A null incoming rates object leaves the current rates untouched.
            if (incoming == null)
                return;

            // Floor rates (same payloads each company stores; value-copy only)
            DefaultBiddingRates.fieldRate = incoming.fieldRate;
            DefaultBiddingRates.fieldOTRate = incoming.fieldOTRate;
            DefaultBiddingRates.fieldDTRate = incoming.fieldDTRate;
            DefaultBiddingRates.fieldNightRate = incoming.fieldNightRate;
            DefaultBiddingRates.shopRate = incoming.shopRate;
            DefaultBiddingRates.shopOTRate = incoming.shopOTRate;
            DefaultBiddingRates.shopDTRate = incoming.shopDTRate;
        }
		/// <summary>
		/// Collections missing from the stored JSON may come back null. After the base step, the
		/// Ensure calls rebuild them and seed empty departments and sheets.
		/// </summary>
		protected override void InternalOnDeserialized()
		{
			base.InternalOnDeserialized();

			EnsureDefaultDepartments();
            EnsureDefaultLaborRateSheets();
            EnsureJobFolderTemplate();
		}

		/// <summary>
		/// Company-wide labor pricing catalog. Seeded with <see cref="LaborRateSheet.DefaultSheetGuid"/> (markup 0) on load when empty.
		/// </summary>
		public ObservableDocumentCollection<LaborRateSheet> LaborRateSheets
        {
            get => _laborRateSheets;
            set => SetCollection(ref _laborRateSheets, value);
        }

        public void EnsureDefaultLaborRateSheets()
        {
            if (_laborRateSheets == null)
                _laborRateSheets = new ObservableDocumentCollection<LaborRateSheet>(this, nameof(LaborRateSheets));

            LaborRateSheet.EnsureDefaults(LaborRateSheets);
        }

        /// <summary>
        /// Company-standard nested project folder tree (JSON from platform templates such as Electrical/Plumbing).
        /// Root <see cref="JobFolderNode"/> rows are the JSON root objects; mutating the collection propagates to new projects.
        /// </summary>
        public ObservableDocumentCollection<JobFolderNode> JobFolderTemplate
        {
            get => _jobFolderTemplate;
            set => SetCollection(ref _jobFolderTemplate, value);
        }

        public void EnsureJobFolderTemplate()
        {
            // Unlike departments and rate sheets, the folder template gets no default rows; it is
            // only made non-null.
            if (_jobFolderTemplate == null)
                _jobFolderTemplate = new ObservableDocumentCollection<JobFolderNode>(this, nameof(JobFolderTemplate));
        }

        /// <summary>
        /// Assigned in the constructor; EnsureDefaultLaborRateSheets rebuilds it if it is later
        /// null.
        /// </summary>
        private ObservableDocumentCollection<LaborRateSheet> _laborRateSheets = null!;

        /// <summary>
        /// A physical address of the company if it is a walk-in business.
        /// </summary>
        public address CloneAddress() => new()
        {
            address1 = Address,
            address2 = Address2,
            city = City,
            state = State,
            zip = Zip
        };

		private ObservableDocumentCollection<CompanyDepartment> _departments = null!;
        private ObservableDocumentCollection<JobFolderNode> _jobFolderTemplate = null!;
    }

}
