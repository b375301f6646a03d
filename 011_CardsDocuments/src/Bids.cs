/*
 * A dynamic wrapper that exposes an object's properties through reflection and relays its change
 * notifications, plus the bid group document and subclasses that map onto existing cache types.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Calteto.Repository;


namespace Cards.Documents
{
    /// <summary>
    /// Property lookups use typeof(T), not the runtime type, so members declared only on a subclass
    /// of T are not found. An unknown name returns false, which makes the dynamic access fail at
    /// run time.
    /// </summary>
    public class Wrapper<T> : DynamicObject, INotifyPropertyChanged
    {
        private T obj;
        Type type;
        public Wrapper(T item)
        {
            obj = item;
            // Relaying the wrapped object's PropertyChanged lets bindings on the wrapper see
            // changes made directly to the item. The event is re-raised with the wrapper as
            // sender.
            if (item is INotifyPropertyChanged pc)
                pc.PropertyChanged += pc_PropertyChanged;
            type = typeof(T);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            PropertyInfo prop = type.GetProperty(binder.Name);
            if (prop != null)
            {
                object value = prop.GetValue(obj, null);
                result = value;
                return true;
            }

            result = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            PropertyInfo prop = type.GetProperty(binder.Name);
            if (prop != null)
            {
                prop.SetValue(obj, value, null);
                return true;
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        void pc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }
    }

    [CardsAuth(RoleTypes.Bids)]
    [SyncGroup(SyncGroups.Bids, "bidId")]
    /// <summary>
    /// Represents a collection of bidDrawings GROUPED
    /// </summary>
#nullable enable
    public class bidGroup : baseGroup, IBidGroup
    {
        private string _bidId = string.Empty;
        private string _priceId = string.Empty;

        public string bidId { get => _bidId; set => Set(ref _bidId, value); }
        public string priceId { get => _priceId; set => Set(ref _priceId, value); }

        protected override async Task OnquanChangedAsync(ILocator loc)
        {
            // Skipped while loading, so restored quantities do not trigger recalculation.
            // Otherwise parts and child groups are refreshed first, so the bid-wide Recalculate
            // sees their updated values.
            if (IsDeserializing)
                return;
            foreach (var part in this.Parts(loc))
                await part.UpdateCalculateValues(loc);
            foreach (var group in this.Groups(loc))
                await group.UpdateTotalQuan(loc);
            var b = this.Bid(loc);
            if (b != null)
                CalculationLogic.Recalculate(b, loc);
        }
    }

#nullable restore

    /// <summary>
    /// Declared against the bidGroup cache type, so this class is stored and reported under the
    /// bidGroup document type.
    /// </summary>
    [CacheType(typeof(bidGroup))]
    public class bidDrawing : bidGroup
    {
        //make sure all the drawing Ids get transfered to the new doc type.
        public override string docType => nameof(bidGroup);
    }
    [CacheType(typeof(bidGroup))]
    public class bidAssembly : bidGroup
    {
        //make sure all the drawing Ids get transfered to the new doc type.
        public override string docType => nameof(bidGroup);
    }

    [CacheType(typeof(bidPrice))]
    public class bidAlternate : bidPrice
    {
        //make sure all the drawing Ids get transfered to the new doc type.
        public override string docType => nameof(bidPrice);
    }
}
