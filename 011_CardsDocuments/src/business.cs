using Calteto.Repository;

namespace Cards.Documents
{

    /// <summary>
    /// Represents a business partner - Such as a customer, vendor, or supplier use <see cref="IsCustomer"/> for customer and <see cref="IsVendor"/> for supplier.
    /// </summary>
    [SyncGroup("Businesses", true), CardsAuth("Vendors", "Customers")]
    public class business: prospect, IBusiness
    {
		/// <summary>
		/// A compatibility wrapper for the cloud data to treat business like a customer and a vendor
		/// </summary>
		public business() : base()
        {
        }

		/// <summary>
		/// Setting Id also resets the customer and vendor flags from the id's type part, so synced
		/// documents take their kind from the id.
		/// </summary>
		public override string Id { get => base.Id;
            set
            {
                base.Id = value;
                EnsureKindFromId();
            }
        }

        /// <summary>
        /// ensures this.IsCustomer or IsVendor flags are set to match
        /// the id.
        /// </summary>
        /// <remarks>
        /// the Sync system gets a mixed bag.
        /// in the vendors group or the customers group we need to ensure
        /// the temporary sync container has the flags in the business document correct
        /// </remarks>
        public void EnsureKindFromId()
        {
            // Only "customer" and "vender" change the flags; any other type leaves them as they
            // are.
            var type = this.IdStringParts().typename;

            if (type == "customer")
            {
                IsCustomer = true;
                IsVendor = false;
                return;
			}

            if (type == "vender")
            {
                IsVendor = true;
                IsCustomer = false;
			}
		}

		public override string docType
        {
			get
            {
                // Customer only gives "customer", vendor only gives "vender", neither gives
                // "business", and both gives the type already in the id.
                return IsCustomer ? IsVendor ? this.IdStringParts().typename : "customer" : IsVendor ? "vender" : "business";
			}
		}

		/// <summary>
		/// A null business converts to businessRecord.Empty, never to null.
		/// </summary>
		public static implicit operator businessRecord(business? b) => b is null ? businessRecord.Empty : new(b.Id, b.name, b.nickname, b.Address);

	}
}
