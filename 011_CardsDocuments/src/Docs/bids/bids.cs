/*
 * Bid documents: a template that holds parts and references to other templates, the quantity
 * carried by each template reference, and a priced line item. The line item points back at its
 * bid, part, assembly and drawing by string ids. Both documents are marked with the "Bids" sync
 * group, the same kind that SignalRGroupAuthorization maps to read access on "bid" documents.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Calteto.Documents;

namespace Cards.Documents.Docs.bids
{
    [SyncGroup("Bids", true)]
    public class bidTemplate : TDocument
    {
        /// <summary>
        /// Both collections start empty, so a new template can be added to at once; the setters
        /// still accept null.
        /// </summary>
        public bidTemplate() {
            _parts = [];
            _templates = [];
        }

        private string _name;
        public string Name { get => _name; set => Set(ref _name, value); }

        private ObservableCollection<bidPart> _parts;
        public ObservableCollection<bidPart> Parts { get => _parts; set => Set(ref _parts, value); }

        private ObservableCollection<bidTemplateRef> _templates;
        public ObservableCollection<bidTemplateRef> BidTemplates { get => _templates; set => Set(ref _templates, value); }

        private string _bidId;
        public string bidId { get => _bidId; set => Set(ref _bidId, value); }
    }
    public class bidTemplateRef : SubDocument
    {
        private int _quan;
        public int quan { get => _quan; set => Set(ref _quan, value); }
    }

    [SyncGroup("Bids", true)]
    public class bidLineItem : TDocument
    {
        /// <summary>
        /// Quantity, PricePer and Amount are stored as given; nothing here computes Amount from the
        /// other two.
        /// </summary>
        private int _quantity;
        public int Quantity { get => _quantity; set => Set(ref _quantity, value); }
        private double _pricePer;
        public double PricePer { get => _pricePer; set => Set(ref _pricePer, value); }
        private double _amount;
        public double Amount { get => _amount; set => Set(ref _amount, value); }
        private string _desc;
        public string Description { get => _desc; set => Set(ref _desc, value); }
        private bidLineItemType _lineItemType;
        public bidLineItemType LineItemType { get => _lineItemType; set => Set(ref _lineItemType, value); }
        /// <summary>
        /// These ids are plain strings; nothing in this class checks that the referenced documents
        /// exist.
        /// </summary>
        private string _bidId;
        public string BidId { get => _bidId; set => Set(ref _bidId, value); }
        private string _bidPartId;
        public string PartId { get => _bidPartId; set => Set(ref _bidPartId, value); }
        private string _bidAssemblyId;
        public string AssemblyId { get => _bidAssemblyId; set => Set(ref _bidAssemblyId, value); }
        private string _bidDrawingId;
        public string DrawingId { get => _bidDrawingId; set => Set(ref _bidDrawingId, value); }
    }
}
