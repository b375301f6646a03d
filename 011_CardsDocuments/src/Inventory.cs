/*
 * Models received stock of a material and the pieces cut from it. CreateInventory turns a purchase
 * order item into a root inventory record and links the two both ways. Cut marks a record as used
 * and makes one child per remnant, each pointing to its parent through cutFromId and to the root
 * through mainId. Scrap retires a record without making children. The document loader and
 * inventory service, resolved through an ILocator, fetch parents, children, trees and order items.
 */
using Cards.Documents.Docs.material;
using System;
using System.Collections.Generic;
using Cards.Services;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;
using System.Threading.Tasks;

#nullable disable
namespace Cards.Documents
{
    /// <summary>
    /// Created after receiving a shipment of a material. 
    /// </summary>
    [SyncGroup("Inventory", true)]
    public class inventory : material, IJobMaterial
    {
        public double sortNumber 
        {
            // Derived from receivedOn, or 0 when it is null. The setter discards any value, so
            // this always follows the receipt date.
            get => receivedOn.ToLong() ?? 0 ;
            set {}
        }

        string _heatnumber;
        public string heatnumber { get => _heatnumber; set => Set(ref _heatnumber, value); }

        string _cutFromId;
        public string cutFromId { get => _cutFromId; set => Set(ref _cutFromId, value); }

        string _mainId;
        public string mainId { get => _mainId; set => Set(ref _mainId, value); }

        string _poitemId;
        /// <summary>
        /// The Id of the <see cref="poitem"/> this order of the inventory is associated with.
        /// </summary>
        public string poitemId { get => _poitemId; set => Set(ref _poitemId, value); }

        string _receiptId;
        public string receiptId { get => _receiptId; set => Set(ref _receiptId, value); }

        long _number;
        public long number { get => _number; set => Set(ref _number, value); }

        System.DateTime? _cutOn;
        public System.DateTime? cutOn { get => _cutOn; set => Set(ref _cutOn, value); }

        System.DateTime? _receivedOn;
        public System.DateTime? receivedOn { get => _receivedOn; set => Set(ref _receivedOn, value); }

        string _job;
        public string job { get => _job; set => Set(ref _job, value); }

        bool _scrapped;
        public bool scrapped { get => _scrapped; set => Set(ref _scrapped, value); }

        string _notes;
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string notes { get => _notes; set => Set(ref _notes, value); }

        /// <summary>
        /// Setting null stores a new empty list, so callers can add ids without a null check.
        /// </summary>
        List<string> _mtrAttachmentIds = new List<string>();
        public List<string> mtrAttachmentIds
        {
            get => _mtrAttachmentIds;
            set => Set(ref _mtrAttachmentIds, value ?? new List<string>());
        }
    }

    /// <summary>
    /// One piece produced by a cut: how many pieces there are and their length.
    /// </summary>
    public class remnant: PropertyChangedBase
    {
        int _quan;
        public int quan { get => _quan; set => Set(ref _quan, value); }

        int _length;
        public int length { get => _length; set => Set(ref _length, value); }
    }

    public static class inventoryEX {
        public static inventory CreateInventory(this poitem po, DateTime receivedOn) {
            // Takes the heat number, quantity and job from the order item itself.
            return po.CreateInventory(receivedOn, po.heatnumber, po.quan, po.job);
        }

        public static inventory CreateInventory(
                            this poitem po, 
                            DateTime receivedOn, 
                            string heatnumber, 
                            int quanReceived,
                            string job
                            ) {
            var inv = material.Create<inventory>(po);
            inv.quan = quanReceived;
            inv.heatnumber = heatnumber;
            inv.job = job;
            inv.receivedOn = receivedOn;
            inv.poitemId = po.Id;
            // The new record is its own root, so later cuts carry this id down to every
            // descendant.
            inv.mainId = inv.Id;
            inv.number = po.number;
            // Links the order item back to this record, the reverse of poitemId above.
            po.inventoryId = inv.Id;
            return inv;
        }

        public static inventory Clone(this inventory inv) {
            return inv.CloneNew();
        }

        public static void Scrap(this inventory inv, DateTime cutOn) {
            // A record already cut or scrapped is left unchanged, so the first scrap date stands.
            if(!inv.cutOn.HasValue && !inv.scrapped) {
                inv.scrapped = true;
                inv.cutOn = cutOn;
            }
        }

        public static IEnumerable<inventory> Cut(this inventory inv, DateTime cutOn, IEnumerable<remnant> rems) {
            var list = new List<inventory>();
            // A record already cut yields an empty list and is not changed again.
            if(!inv.cutOn.HasValue) {
                inv.cutOn = cutOn;
                // Attachment ids are fetched once, and each child gets its own copy of the list,
                // so changing one child's list leaves the others alone.
                var attachIds = InventoryTrace.ShareAttachmentIds(inv);
                foreach (var rem in rems) {
                    var child = inv.Clone();
                    child.quan = rem.quan;
                    child.length = rem.length;
                    // Children count as received on the cut date, which also sets their
                    // sortNumber. They start uncut and unscrapped, so they can be cut or scrapped
                    // later.
                    child.receivedOn = cutOn;
                    child.cutOn = null;
                    child.scrapped = false;
                    child.cutFromId = inv.Id;
                    child.mainId = inv.mainId;
                    child.poitemId = inv.poitemId;
                    child.heatnumber = inv.heatnumber;
                    child.mtrAttachmentIds = new List<string>(attachIds);
                    // Runs once per remnant. With no remnants, the parent is still marked cut but
                    // keeps its job.
                    inv.job = string.Empty;
                    list.Add(child);
                }
            }

            return list;
        }
        public static Task<inventory> GetParent(this inventory inv, ILocator loc) {
            // Loads the record named by cutFromId, the one this record was cut from.
            return loc.Current.Resolve<IDocumentLoader>().LoadDocument<inventory>(inv.cutFromId);
        }

        public static Task<IEnumerable<inventory>> GetChildren(this inventory inv, ILocator loc) {
            return loc.Current.Resolve<IInventoryService>().GetChildren(inv);
        }

        public static Task<IEnumerable<inventory>> GetTree(this inventory inv, ILocator loc) {
            return loc.Current.Resolve<IInventoryService>().GetTree(inv);
        }

        public static Task<poitem> GetPOItem(this inventory inv, ILocator loc) {
            return loc.Current.Resolve<IDocumentLoader>().LoadDocument<poitem>(inv.poitemId);
        }

    }
}
