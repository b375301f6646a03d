/*
 * Presents a business document to the UI. Every property and method simply reads from, writes to
 * or calls the wrapped document, so all behaviour lives there. The only constructor takes a
 * locator and is the one marked ActivatorUtilitiesConstructor for dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents {
    public class businessVM : DocumentVM<business>, IBusinessVM {
        [ActivatorUtilitiesConstructor]
        public businessVM(ILocator loc) : base(loc) {
        }

        public bool IsCustomer { get => doc.IsCustomer; set => doc.IsCustomer = value; }
        public bool IsVendor { get => doc.IsVendor; set => doc.IsVendor = value; }
        public string abbreviation { get => doc.abbreviation; set => doc.abbreviation = value; }
        public address Address { get => doc.Address; set => doc.Address = value; }
        public ObservableDocumentCollection<communication> communications => doc.communications;
        public ObservableDocumentCollection<contact> Contacts => doc.Contacts;
        public string displayname => doc.displayname;
        public bool IsActive { get => doc.IsActive; set => doc.IsActive = value; }
        public string name { get => doc.name; set => doc.name = value; }
        public string nickname { get => doc.nickname; set => doc.nickname = value; }

        /// <summary>
        /// c defaults to null and is passed on unchanged, so what an empty call adds is up to the
        /// document's AddContact.
        /// </summary>
        public void AddContact(contact? c = default(contact)) {
            doc.AddContact(c);
        }
        /// <summary>
        /// Looks up a contact by id on the document; the result for an unknown id is whatever the
        /// document returns.
        /// </summary>
        public contact Contact(string id) {
            return doc.Contact(id);
        }
        public string GetEmail() {
            return doc.GetEmail();
        }
        public bool HasEmail() {
            return doc.HasEmail();
        }
    }
}
