/*
 * Holds the filter values for a bid search: five text fields, two date ranges, a status, an active
 * flag and a day count. Every settable property writes through the inherited Set. Execute turns
 * true as soon as any one filter is set. ClearParameters restores the default set, and
 * FilterString renders the filters in use as a readable summary through the FilterString builder.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class BidQueryParameters : QueryParameters
    {
        private string _customer;
        public string Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                Set(ref _customer, value);
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }


        private string _estimator;
        public string Estimator
        {
            get
            {
                return _estimator;
            }
            set
            {
                Set(ref _estimator, value);
            }
        }

        private string _number;
        public string Number
        {
            get
            {
                return _number;
            }
            set
            {
                Set(ref _number, value);
            }
        }

        private string _address;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                Set(ref _address, value);
            }
        }

        private DateRange _receiveddate;
        public DateRange ReceivedDate
        {
            get
            {
                return _receiveddate;
            }
            set
            {
                Set(ref _receiveddate, value);
            }
        }

        private DateRange _date;
        public DateRange Date
        {
            get
            {
                return _date;
            }
            set
            {
                Set(ref _date, value);
            }
        }

        /// <summary>
        /// Null means no status filter, and both Execute and FilterString treat it as unset.
        /// </summary>
        private BidStatus? _status;
        public BidStatus? Status
        {
            get
            {
                return _status;
            }
            set
            {
                Set(ref _status, value);
            }
        }

        /// <summary>
        /// Kept out of JSON because it only wraps Status. The getter builds a new BidStatusItem
        /// from Status on each read. Setting it writes the item's Value back to Status, and a null
        /// item clears Status.
        /// </summary>
        [JsonIgnore]
        public BidStatusItem StatusItem
        {
            get 
            { 
                return new BidStatusItem(Status); 
            }
            set 
            {
                Status = value?.Value;
            }
        }

        private bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                Set(ref _active, value);
            }
        }

        /// <summary>
        /// Null means no day limit. Zero is a set value, so ActiveDays of 0 already makes Execute
        /// true.
        /// </summary>
        private int? _activeDays;
        public int? ActiveDays
        {
            get
            {
                return _activeDays;
            }
            set
            {
                Set(ref _activeDays, value);
            }
        }

        [JsonIgnore]
        public override bool Execute
        {
            get
            {
                // The checks are joined by OR, so a single filter in use is enough. Active alone,
                // or ActiveDays set to 0 with everything else empty, returns true.
                return
                    Active ||
                    ActiveDays != null ||
                    Status != null ||
                    Date.NotEmpty() ||
                    ReceivedDate.NotEmpty() ||
                    Address.NotEmpty() ||
                    Number.NotEmpty() ||
                    Estimator.NotEmpty() ||
                    Name.NotEmpty() ||
                    Customer.NotEmpty();
            }
        }

        /// <summary>
        /// Clears and resets the QueryParameters back to the default settings
        /// </summary>
        public void ClearParameters()
        {
            Customer = null;
            Number = null;
            Name = null;
            Estimator = null;
            Address = null;
            // The null-conditional leaves a missing range as null and calls Clear on an existing
            // range instead of replacing the object.
            Date?.Clear();
            ReceivedDate?.Clear();
            Status = null;

            // The default has Active set to true, so after this call Execute still returns true
            // through its first check.
            Active = true;
            ActiveDays = null;
        }

        /// <summary>
        /// returns a string representing the current set of filters taken from the QueryParameters
        /// </summary>
        public string FilterString()
        {
            // Each builder call skips null, empty, false or valueless inputs, so only the filters
            // in use appear, joined by commas in call order.
            var val = new FilterString();

            val.AddBool(Active, nameof(Active));
            val.Add(Customer, nameof(Customer));
            val.Add(Number, nameof(Number));
            val.Add(Name, nameof(Name));
            val.Add(Address, nameof(Address));
            val.AddDate(Date, nameof(Date));
            val.AddDate(ReceivedDate, nameof(ReceivedDate));
            val.AddEnum(Status, nameof(Status));
            val.AddBool(Active, nameof(Active));
            val.Add(ActiveDays, nameof(ActiveDays));

            return val.ToString();
        }

    }
}
