using Cards.Documents;
#pragma warning disable Calteto001

namespace Dorririo.UI.Components
{
	/// <summary>
	/// Bridges the shared <see cref="ISOV"/> chain (<see cref="ISOVPart"/>,
	/// <see cref="ISOVGroup"/>, <see cref="ISOVPrice"/>) to the bid SOV grid.
	/// Each property reaches through the interface the underlying type
	/// implements; a column that does not apply to a row's kind reads a
	/// default value and ignores writes.
	/// </summary>
	public class SovWrapper
	{
		/// <summary>
		/// The wrapper holds the same ISOV instance it was given, so every setter writes straight
		/// through to the caller's object and no copy is kept here.
		/// </summary>
		public SovWrapper(ISOV sov)
		{
			this.sov = sov;
		}
		ISOV sov;

		public ISOV Sov => sov;
		public string Id => sov.Id;
		public bool IsPart => sov is ISOVPart;
		public bool IsGroup => sov is ISOVGroup;
		public bool IsPrice => sov is ISOVPrice;
		/// <summary>
		/// Parts are the leaves; only groups and prices report children, which the grid uses to
		/// decide whether a row can expand.
		/// </summary>
		public bool HasChildren => sov is ISOVGroup or ISOVPrice;
		public string SOVName => sov.SOVName;

		// Bid only: line-item identity/status flags.
		public string bidItemId { get => sov.bidItemId; set => sov.bidItemId = value; }
		public string jobId { get => sov.jobId; set => sov.jobId = value; }
		public string sovId { get => sov.sovId; set => sov.sovId = value; }
		public SOVStatus Status { get => sov.Status; set => sov.Status = value; }
		public bool StatusChangable { get => sov.StatusChangable; set => sov.StatusChangable = value; }
		public decimal PercentComplete { get => sov.PercentComplete; set => sov.PercentComplete = value; }

		public bool IsActive { get => sov.IsActive; set => sov.IsActive = value; }
		public bool fob { get => sov.fob; set => sov.fob = value; }
		public AUTO Galvanized { get => sov.Galvanized; set => sov.Galvanized = value; }
		public double sortNumber { get => sov.sortNumber; set => sov.sortNumber = value; }
		public BidCalculation Calculation { get => sov.Calculation; set => sov.Calculation = value; }
		public string Scope { get => sov.Scope; set => sov.Scope = value; }
		public string Exclusions { get => sov.Exclusions; set => sov.Exclusions = value; }
		// Part.mark / Group.name / Price.Name — three different storage names
		// behind the one grid column.
		public string Name
		{
			// Price is tested before group and part, so a type implementing more than one of these
			// interfaces reads and writes its price Name.
			get => sov switch
			{
				ISOVPrice price => price.Name,
				ISOVGroup group => group.name,
				ISOVPart part => part.mark,
				_ => ""
			};
			set
			{
				switch (sov)
				{
					case ISOVPrice price: price.Name = value; break;
					case ISOVGroup group: group.name = value; break;
					case ISOVPart part: part.mark = value; break;
				}
			}
		}
		// Part/Group .mark.
		public string Description
		{
			// Both Name and Description write part.mark on a part, so editing either column on a
			// part row changes the other.
			get => sov switch
			{
				ISOVPart part => part.mark,
				ISOVGroup group => group.mark,
				_ => ""
			};
			set
			{
				switch (sov)
				{
					case ISOVPart part: part.mark = value; break;
					case ISOVGroup group: group.mark = value; break;
				}
			}
		}
		public string DisplayDescription => sov switch
		{
			ISOVPart part => part.DisplayDescription,
			ISOVGroup group => group.DisplayDescription,
			ISOVPrice price => price.DisplayDescription,
			_ => ""
		};
		/// <summary>
		/// Price comes first so its own grandtotal wins over IGrandTotal when a type implements
		/// both; anything else reads 0.
		/// </summary>
		public decimal grandtotal => sov switch
		{
			ISOVPrice price => price.grandtotal,
			IGrandTotal total => total.grandtotal,
			_ => 0
		};
		// Part.quanPer / Group.quan — grid "quan" column is the per-unit
		// quantity; the group's overall count lives in totalquan.
		public int quan
		{
			// Non-part, non-group rows read 1 rather than 0, so a price row counts as a single
			// unit in any multiplication the grid does.
			get => sov switch { ISOVPart part => part.quanPer, ISOVGroup group => group.quan, _ => 1 };
			set
			{
				switch (sov)
				{ case ISOVPart part: part.quanPer = value; break; case ISOVGroup group: group.quan = value; break; }
			}
		}
		// Part/Group totalquan — IQuan.quan on a Part, the group's own
		// roll-up total on a Group.
		public int totalquan
		{
			// The part's stored quan shows under totalquan, while its quanPer shows under quan;
			// swapping these two columns would swap per-unit and total counts.
			get => sov switch { ISOVPart part => part.quan, ISOVGroup group => group.totalquan, _ => 1 };
			set
			{
				switch (sov)
				{ case ISOVPart part: part.quan = value; break; case ISOVGroup group: group.totalquan = value; break; }
			}
		}
		// Part-only material columns; reads/writes are no-ops on groups/prices.
		public string type { get => sov is ISOVPart p ? p.type : ""; set { if (sov is ISOVPart p) p.type = value; } }
		public string size { get => sov is ISOVPart p ? p.size : ""; set { if (sov is ISOVPart p) p.size = value; } }
		public string grade { get => sov is ISOVPart p ? p.grade : ""; set { if (sov is ISOVPart p) p.grade = value; } }
		public int length { get => sov is ISOVPart p ? p.length : 0; set { if (sov is ISOVPart p) p.length = value; } }
		public string finish { get => sov is ISOVPart p ? p.finish : ""; set { if (sov is ISOVPart p) p.finish = value; } }
		public decimal weight { get => sov switch { ISOVPart p => p.weight, ISOVGroup g => g.weight, _ => 0 }; set { switch (sov) { case ISOVPart p: p.weight = value; break; case ISOVGroup g: g.weight = value; break; } } }
		public string notes { get => sov switch { ISOVPart p => p.notes, ISOVGroup g => g.notes, _ => "" }; set { switch (sov) { case ISOVPart p: p.notes = value; break; case ISOVGroup g: g.notes = value; break; } } }
		public string reference { get => sov switch { ISOVPart p => p.reference, ISOVGroup g => g.reference, _ => "" }; set { switch (sov) { case ISOVPart p: p.reference = value; break; case ISOVGroup g: g.reference = value; break; } } }
		// Bid-only man-hours columns (FieldHoursPer / ShopHoursPer on groups).
		public decimal fieldhours { get => sov switch { ISOVPart p => p.fieldhours, ISOVGroup g => g.FieldHoursPer, _ => 0 }; set { switch (sov) { case ISOVPart p: p.fieldhours = value; break; case ISOVGroup g: g.FieldHoursPer = value; break; } } }
		/// <summary>
		/// On a part, shop hours come from the part's hours field, not a field named shophours.
		/// </summary>
		public decimal shophours { get => sov switch { ISOVPart p => p.hours, ISOVGroup g => g.ShopHoursPer, _ => 0 }; set { switch (sov) { case ISOVPart p: p.hours = value; break; case ISOVGroup g: g.ShopHoursPer = value; break; } } }

		// Bid-only cost columns.
		public decimal costper { get => sov is ISOVPart p ? p.costper : 0; set { if (sov is ISOVPart p) p.costper = value; } }
		/// <summary>
		/// Rows that are not parts read the enum's default value, not a real designation.
		/// </summary>
		public costdesig costdesig { get => sov is ISOVPart p ? p.costdesig : default; set { if (sov is ISOVPart p) p.costdesig = value; } }

		// Bid-only: the calculation's subtotal.
		public decimal SubTotal => sov.Calculation?.SubTotal ?? 0;
		// Bid-only: same value as grandtotal.
		public decimal Total => grandtotal;

		// Bid-only price/rate leaf (ISOVPrice : IBasePrice).
		public decimal price { get => sov is ISOVPrice p ? p.price : 0; set { if (sov is ISOVPrice p) p.price = value; } }
		public string JobType { get => sov is ISOVPrice p ? p.JobType : ""; set { if (sov is ISOVPrice p) p.JobType = value; } }
		public bool RoundPrice { get => sov is ISOVPrice p ? p.RoundPrice : false; set { if (sov is ISOVPrice p) p.RoundPrice = value; } }
	}
}
