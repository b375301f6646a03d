/*
 * Wraps a jobSOV calculation document for the view layer: most properties read or write the
 * matching member of doc, while two child sets are built on first read and cached in fields. SOVs
 * comes from the VMChildren extension on this view model. CalcChildren turns the document's
 * CalcChildren into ICalculationVM entries through VMTransform, and both use the inherited
 * Locator. Changes to the Calculation property are routed to the document's CalculationChanged
 * handler. Dispose releases the base and then whichever cached sets were built.
 */
using System;
using Calteto.Repository;
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;


namespace Cards.Documents
{
	public class jobSOVVM : CalculationVM<jobSOV>, IJobSOVVM
	{
		public jobSOVVM(jobSOV doc, ILocator loc) : base(doc, loc)
		{

		}
		[ActivatorUtilitiesConstructor]
		public jobSOVVM(ILocator loc) : base(loc)
		{

		}

		/// <summary>
		/// Cache for SOVs; it is null until the first read, and after that the same set is returned
		/// each time.
		/// </summary>
		DocumentSet<ISOVVM>? _sovs;
		public DocumentSet<ISOVVM> SOVs
		{
			get
			{
				return _sovs ?? (_sovs = this.VMChildren());
			}
		}

		/// <summary>
		/// Cache for CalcChildren, filled by the same null-coalescing pattern as _sovs.
		/// </summary>
		DocumentSet<ICalculationVM>? _calcchildren;
		public DocumentSet<ICalculationVM> CalcChildren
		{
			get { return _calcchildren ?? (_calcchildren = doc.CalcChildren(Locator).VMTransform<ICalculation, ICalculationVM>(Locator)); }
		}

		#region IJobSOV Members


		public JobHoursSummary ActiveHours
		{
			get
			{
				return doc.ActiveHours;
			}
			set
			{
				doc.ActiveHours = value;
			}
		}

		public decimal FieldActualHours
		{
			get
			{
				return doc.FieldActualHours;
			}
			set
			{
				doc.FieldActualHours = value;
			}
		}

		public decimal FieldHoursDifference
		{
			get
			{
				return doc.FieldHoursDifference;
			}
			set
			{
				doc.FieldHoursDifference = value;
			}
		}

		public decimal fobPrice
		{
			get { return doc.fobPrice; }
		}



		public decimal grandtotal
		{
			get
			{
				return doc.grandtotal;
			}
			set
			{
				doc.grandtotal = value;
			}
		}

		public decimal DisplayPrice
		{
			get { return doc.DisplayPrice; }
		}

		public string jobPriceId
		{
			get
			{
				return doc.jobPriceId;
			}
			set
			{
				doc.jobPriceId = value;
			}
		}

		public string JobType
		{
			get
			{
				return doc.JobType;
			}
			set
			{
				doc.JobType = value;
			}
		}

		public HistoryCollection<decimal> PercentCompleteHistory
		{
			get
			{
				return doc.PercentCompleteHistory;
			}
			set
			{
				doc.PercentCompleteHistory = value;
			}
		}

		public decimal price
		{
			get
			{
				return doc.price;
			}
			set
			{
				doc.price = value;
			}
		}

		public decimal ShopActualHours
		{
			get
			{
				return doc.ShopActualHours;
			}
			set
			{
				doc.ShopActualHours = value;
			}
		}

		public decimal ShopHoursDifference
		{
			get
			{
				return doc.ShopHoursDifference;
			}
			set
			{
				doc.ShopHoursDifference = value;
			}
		}

		public decimal SOVDifference
		{
			get
			{
				return doc.SOVDifference;
			}
			set
			{
				doc.SOVDifference = value;
			}
		}

		#endregion

		#region ISOV

		public ObservableDocumentCollection<Glue> Glue
		{
			get
			{
				return doc.Glue;
			}
			set
			{
				doc.Glue = value;
			}
		}

		public string SOVName
		{
			get { return doc.SOVName; }
		}

		public string bidItemId
		{
			get
			{
				return doc.bidItemId;
			}
			set
			{
				doc.bidItemId = value;
			}
		}

		public string jobId
		{
			get
			{
				return doc.jobId;
			}
			set
			{
				doc.jobId = value;
			}
		}

		public string sovId
		{
			get
			{
				return doc.sovId;
			}
			set
			{
				doc.sovId = value;
			}
		}

		public SOVStatus Status
		{
			get
			{
				return doc.Status;
			}
			set
			{
				doc.Status = value;
			}
		}

		public bool StatusChangable
		{
			get
			{
				return doc.StatusChangable;
			}
			set
			{
				doc.StatusChangable = value;
			}
		}

		public HistoryCollection<SOVStatus> StatusHistory
		{
			get
			{
				return doc.StatusHistory;
			}
			set
			{
				doc.StatusHistory = value;
			}
		}

		public decimal PercentComplete
		{
			get
			{
				return doc.PercentComplete;
			}
			set
			{
				doc.PercentComplete = value;
			}
		}
		/// <summary>
		/// Recomputes the job type from the document using the inherited Locator and stores it on
		/// doc.JobType, so it overwrites any value set through the JobType property.
		/// </summary>
		public void UpdateJobType()
		{
			doc.JobType = doc.CalculateJobType(Locator);
		}
		#endregion

		/// <summary>
		/// Names the document handler to run when a property changes. Only "Calculation", as
		/// produced by nameof, maps to doc.CalculationChanged, and every other name gets null.
		/// </summary>
		protected override Action<ILocator>? PropertyChangedAction(string property)
		{
			switch (property)
			{
				case nameof(doc.Calculation):
					return doc.CalculationChanged;
				default:
					return null;
			}			
		}
		#region IsJobSOVVM Members

		/// <summary>
		/// Base cleanup runs first; the null-conditional calls then dispose only the child sets
		/// that were actually built.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			_sovs?.Dispose();
			_calcchildren?.Dispose();
		}
		public void SetCalculation(BidCalculation calc)
		{
			doc.SetCalculation(calc);
		}

		#endregion

		
	}
}
