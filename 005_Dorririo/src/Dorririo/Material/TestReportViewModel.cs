/*
 * Loads a purchase order and its items and saves test-report PDFs against an item. Setting
 * ponumber fetches the PO into CurrentPO. Its change callback loads that PO's items into the
 * repository and exposes them as the poitems DocumentSet. The size-cache methods return new lists
 * of type, size and grade aliases, and AttachPDF stores PDF bytes through PdfService under the
 * item's Id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cards.Services;
using Calteto.Repository;
using Cards.Documents;
using System.IO;
using Cards;

namespace DorriRio.Material
{
    public class TestReportViewModel : CardsViewModelBase
    {
        POService _poservice;
        PdfService _pdfService;
        IMTypeMSizeCache _sizeCache;

        public TestReportViewModel(POService poservice, PdfService pdfService, IMTypeMSizeCache sizeCache, ILocator loc) : base(loc)
        {
            _poservice = poservice;
            _pdfService = pdfService;
            _sizeCache = sizeCache;
        }

        purchaseorder _currentPO;
        poitem _currentPOItem;

        public purchaseorder CurrentPO
        {
            get { return _currentPO; }
            // The pochanged callback drives item loading, which makes the chain ponumber →
            // CurrentPO → poitems.
            set { Set(ref _currentPO, value, pochanged); }
        }

        public poitem CurrentPOItem
        {
            get { return _currentPOItem; }
            set { Set(ref _currentPOItem, value); }
        }

        void pochanged(string prop, purchaseorder po)
        {
            // A null PO starts no load, so the previous poitems stay in place.
            if (po != null)
                Busy(loadpoitemsasync, po.number);
        }

        int? _ponumber;

        public int? ponumber
        {
            get { return _ponumber; }
            set { Set(ref _ponumber, value, ponumberchanged); }
        }

        void ponumberchanged(string prop, int? number)
        {
            if (number.HasValue)
            {
                Task t = Busy(ponumberchangedasync, number.Value);
            }
        }

        async Task ponumberchangedasync(int number)
        {
            var pos = await _poservice.GetPO(number);

            // Takes the first PO that GetPO returns. A null or empty result sets CurrentPO to
            // null.
            CurrentPO = pos?.FirstOrDefault();
        }

        private async Task loadpoitemsasync(long number)
        {

            var items = await _poservice.LoadPOItems(number);

            // Items are stored first, and then the set is built over repository items with that PO
            // number.
            Repository.StoreItems<poitem>(items);
            poitems = Repository.DocumentSet<poitem>(poi => poi.number == number);
        }

        DocumentSet<poitem> _poitems;

        public DocumentSet<poitem> poitems
        {
            get { return _poitems; }

            set
            {
                // The old set is disposed before it is replaced, so each loaded PO gives up its
                // previous set.
                _poitems?.Dispose();
                Set(ref _poitems, value);
            }
        }

        /// <summary>
        /// Each call makes a new collection filled by the cache for the given type.
        /// </summary>
        public ObservableCollection<String> MSizeAliases(String type)
        {
            var msi = new ObservableCollection<String>();

            _sizeCache.FillMSizeAliases(msi, type);

            return msi;
        }

        public ObservableCollection<String> MSizeGrades(String type, String size)
        {
            var msi = new ObservableCollection<String>();

            _sizeCache.FillMSizeGrades(msi, type, size);
            return msi;
        }

        public ObservableCollection<String> MTypeAliases()
        {
            var mta = new ObservableCollection<String>();

            _sizeCache.FillMTypeAliases(mta);

            return mta;
        }

        public void AttachPDF(poitem p, byte [] pdfData)
        {
            Busy(AttachPDFAsync, p, pdfData);
        }

        /// <summary>
        /// The stream wraps the byte array and is disposed once SavePdf completes.
        /// </summary>
        async Task AttachPDFAsync(poitem p, byte [] pdfData)
        {
            using (var ms = new MemoryStream(pdfData))
            {
                await _pdfService.SavePdf(p.Id, ms);
            }
        }
    }

    public static class PDFEX
    {
        /// <summary>
        /// A MemoryStream returns its whole contents whatever its position, while any other stream
        /// is copied from its current position to the end.
        /// </summary>
        public static byte[] GetBytes(this System.IO.Stream stream)
        {
            if (stream is MemoryStream ms)
            {
                return ms.ToArray();
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
