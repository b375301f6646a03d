/*
 * Defines a communication entry (type, description, value) and a contact that holds a name, an
 * address and a collection of communications. When Set reports that name or type changed, a change
 * for the matching Title is raised as well. Each type converts implicitly to an immutable record,
 * and the contact's record carries its communications mapped through AsRecords.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Tools;
using Cards.Documents;

namespace Cards.Documents
{
    public record communicationRecord(string description, communicationType type, string value);


    public class communication : SubDocument, ICommunication
    {
        private string _description;
        private communicationType _comType;
        private string _value;

        public communication()
        {
            // New entries default to PHONE.
            _comType = communicationType.PHONE;
        }

        public string description {
            get => _description;
            set { Set(ref _description, value); }
        }

        public override bool Equals(object obj)
        {
            // Equal when description, value and type all match. Any other object falls back to the
            // base comparison.
            if (obj is communication c)
                return c.description == description && c.value == value && c.type == type;
            return base.Equals(obj);
        }

        public string Title => type.ToString();

        public string value {
            get => _value;
            set { Set(ref _value, value); }
        }

        /// <summary>
        /// Written and read as the enum name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public communicationType type {
            get => _comType;
            set
            {
                if (Set(ref _comType, value))
                {
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        [JsonIgnore]
        public string ValueString => PhoneFormat();

        /// <summary>
        /// For PHONE, FAX and CELL the regex reformats digit runs: "13035551234" becomes "(303)
        /// 555-1234", and a seven-digit "5551234" leaves $1 empty, giving "() 555-1234". Other
        /// types return the value unchanged. A blank value gives empty text.
        /// </summary>
        string PhoneFormat()
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            switch (type)
            {
                case communicationType.PHONE:
                case communicationType.FAX:
                case communicationType.CELL:
                    return System.Text.RegularExpressions.Regex.Replace(value,
                        "1?(\\d{3})?(\\d{3})(\\d{4})", "($1) $2-$3");
                default:
                    return value;
            }
        }

        public override string ToString()
        {
            // Prefixes the formatted value with the text DescritionGetter returns for the type.
            return DescritionGetter.GetDescription(type) + ": " + ValueString;
       }

        public static implicit operator communicationRecord(communication com)
        {
            // A null communication throws here, since its members are read directly.
            return new communicationRecord(com.description, com.type, com.value);
        }
    }

    public class contact : SubDocument
    {
        private ObservableDocumentCollection<communication> _communications;
        string _description;
        string _name;
        address _address;
        bool _active;

        public contact()
        {
            // Every contact starts with an address and an empty communications collection, each
            // tied to this contact under its property name.
            _address = new address(this, nameof(Address));
            communications =
                new ObservableDocumentCollection<communication>(this, nameof(communications));
        }

        /// <summary>
        /// Left out of written JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Cards.Documents.address Address {
            get => _address;
            set { Set(ref _address, value); }
        }

        public bool active {
            get => _active;
            set { Set(ref _active, value); }
        }

        public ObservableDocumentCollection<communication> communications {
            get => _communications;
            set { SetCollection(ref _communications, value); }
        }

        public string description {
            get => _description;
            set { Set(ref _description, value); }
        }
        [JsonIgnore]
        public string Title => name;


        public string name {
            get => _name; set
            {
                if (Set(ref _name, value))
                {
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public string GetEmail()
        {
            // Value of the first EMAIL entry, or null when there is none. Assumes communications
            // is not null.
            return communications.Where(c => c.type == communicationType.EMAIL).Select(c => c.value)
                .FirstOrDefault();
        }

        public string GetPhone()
        {
            // Takes the first PHONE value and the first CELL value, each null when absent, and
            // combines them with IfEmpty, phone first.
            var homePhone = communications
                .Where(c => c.type == communicationType.PHONE)
                .Select(c => c.value)
                .FirstOrDefault();

            var cellPhone = communications
                .Where(c => c.type == communicationType.CELL)
                .Select(c => c.value)
                .FirstOrDefault();

            return homePhone.IfEmpty(cellPhone);
        }

        public bool HasEmail()
        {
            if (communications == null) return false;
            if (communications.Any(c => c.type == communicationType.EMAIL)) return true;
            return false;
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }

        public string FirstName()
        {
            // Text before the first space, or the whole name when there is no space. A null name
            // gives null, and a leading space gives an empty string.
            return name?.Split(' ').FirstOrDefault();
        }

        public static implicit operator contactRecord(contact contact)
        {
            // Builds the record from Id, name and the communications mapped through AsRecords.
            return new contactRecord(contact.Id, contact.name, contact.communications.AsRecords());
        }
    }
}
