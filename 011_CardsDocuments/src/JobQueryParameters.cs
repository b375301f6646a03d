/*
 * Holds the job search criteria a user can set, reports whether any of them is set, and turns them
 * into a compact string for storage. Every property setter routes through the base class Set
 * helper, and ClearParameters resets the criteria through those same setters. Pinned starts out
 * true, so a new or cleared instance still reports something to execute.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Calteto.Tools;
using System.Text.Json.Serialization;

namespace Cards.Documents
{
    public class JobQueryParameters : QueryParameters
    {
        private string? _customer;
        private string? _name;
        private string? _number;
        private string? _address;
        private DateRange? _receiveddate;
        private DateRange? _date;
        /// <summary>
        /// Null means no status criterion; Execute and Passes both treat any non-null value as set.
        /// </summary>
        private JobStatus? _status;
        private bool _active;
        private bool _unbilled;
        private int? _activeYear;
        private bool _flagged;
        private bool _rushflagged;
        private bool _detailingflagged;
        private bool _fieldflagged;
        private bool _retentionflagged;
        private string? _detailer;
        private string? _manager;

        public string? Customer { get => _customer; set => Set(ref _customer, value); }
        public string? Manager { get => _manager; set => Set(ref _manager, value); }
        public string? Name { get => _name; set => Set(ref _name, value); }
        public string? Number { get => _number; set => Set(ref _number, value); }
        public string? Address { get => _address; set => Set(ref _address, value); }
        public DateRange? ReceivedDate { get => _receiveddate; set => Set(ref _receiveddate, value); }
        public DateRange? Date { get => _date; set => Set(ref _date, value); }
        public JobStatus? Status { get => _status; set => Set(ref _status, value); }
        /// <summary>
        /// The getter wraps the current Status in a new EnumValue on every read; setting null
        /// clears Status, and any other value sets Status to the wrapped enum value.
        /// </summary>
        public EnumValue<JobStatus>? StatusItem { get => new(Status); set => Status = value?.Value; }
        public string? Detailer { get => _detailer; set => Set(ref _detailer, value); }
        public bool Active { get => _active; set => Set(ref _active, value); }
        public bool UnBilled { get => _unbilled; set => Set(ref _unbilled, value); }
        public bool Flagged { get => _flagged; set => Set(ref _flagged, value); }
        public bool RetentionFlagged { get => _retentionflagged; set => Set(ref _retentionflagged, value); }
        public bool FieldMeasureFlagged { get => _fieldflagged; set => Set(ref _fieldflagged, value); }
        public bool DetailingFlagged { get => _detailingflagged; set => Set(ref _detailingflagged, value); }
        public bool RushFlagged { get => _rushflagged; set => Set(ref _rushflagged, value); }
        public bool Pinned { get => _pinned; set => Set(ref _pinned, value); }
        public int? ActiveYear { get => _activeYear; set => Set(ref _activeYear, value); }


        // default to show pinned
        private bool _pinned = true;

        /// <summary>
        /// Execute is computed from the other properties, and JsonIgnore keeps it out of serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public override bool Execute
        {
            get
            {
                // True as soon as any single criterion is set; Status counts whenever it is
                // non-null, and because Pinned defaults to true, this is true for a new instance.
                return Active ||
                    Customer.NotEmpty() ||
                    Number.NotEmpty() ||
                    Name.NotEmpty() ||
                    Address.NotEmpty() ||
                    Date.NotEmpty() ||
                    ReceivedDate.NotEmpty() ||
                    Status != default ||
                    UnBilled ||
                    ActiveYear != null ||
                    Flagged ||
                    RetentionFlagged ||
                    FieldMeasureFlagged ||
                    DetailingFlagged ||
                    RushFlagged ||
                    Pinned;
            }
        }


        public void ClearParameters()
        {
            Customer = null;
            Manager = null;
            Number = null;
            Name = null;
            Address = null;
            // Date ranges are emptied in place through Clear rather than replaced, and a null
            // range stays null.
            Date?.Clear();
            ReceivedDate?.Clear();

            Status = null;
            Active = false;
            UnBilled = false;
            ActiveYear = null;
            Flagged = false;
            RetentionFlagged = false;
            FieldMeasureFlagged = false;
            DetailingFlagged = false;
            RushFlagged = false;
            // Pinned goes back to true, matching its initial value, so the cleared state still
            // executes.
            Pinned = true;
        }

        /// <summary>
        /// format parameters into manageable string for storage
        /// </summary>
        /// <returns></returns>
        public string FilterString()
        {
            // Each criterion is passed to the FilterString builder with a label, mostly the
            // property name; UnBilled is labelled with the literal text Unbilled.
            FilterString f = new();
            f.AddBool(Active, nameof(Active));
            f.Add(Customer, nameof(Customer));
            f.Add(Number, nameof(Number));
            f.Add(Name, nameof(Name));
            f.Add(Address, nameof(Address));
            f.AddDate(Date, nameof(Date));
            f.AddEnum(Status, nameof(Status));
            f.AddBool(UnBilled, "Unbilled");
            f.AddBool(Flagged, nameof(Flagged));
            f.AddBool(RetentionFlagged, nameof(RetentionFlagged));
            f.AddBool(DetailingFlagged, nameof(DetailingFlagged));
            f.AddBool(FieldMeasureFlagged, nameof(FieldMeasureFlagged));
            f.AddBool(RushFlagged, nameof(RushFlagged));
            f.AddBool(Pinned, nameof(Pinned));
            return f.ToString();
        }
    }
}
