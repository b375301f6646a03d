/*
 * Exposes a material document to callers by forwarding each property and method to the wrapped
 * document, so all state lives in doc. Derived view models, such as the one for part definitions,
 * reuse these members for material subtypes, and they can override weight because it is virtual.
 */
using System.ComponentModel;
using Calteto.Repository;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Cards.Documents.Tools;

namespace Cards.Documents
{
	/// <summary>
	/// The type parameter is limited to material, so every forwarded member is sure to exist on the
	/// wrapped document.
	/// </summary>
	public class materialVM<T> : DocumentVM<T>, IMaterialVM
		where T : material
	{
		public materialVM(T doc, ILocator loc) : base(doc, loc)
		{
		}

		public materialVM(ILocator loc) : base(loc)
		{
		}

        /// <summary>
        /// Read-only members such as Description, IsEditable, HasErrors and IsFob are taken from
        /// the document on each read, so they reflect its current state.
        /// </summary>
        public string Description => doc.Description;

        public costdesig costdesig { get => doc.costdesig; set { doc.costdesig = value; } }

        public decimal costper { get => doc.costper; set { doc.costper = value; } }

        public bool manualWeight { get => doc.manualWeight; set { doc.manualWeight = value; } }

        public decimal? squarefeet { get => doc.squarefeet; set { doc.squarefeet = value; } }

        public decimal totalcost { get => doc.totalcost; set { doc.totalcost = value; } }

        /// <summary>
        /// Weight is the one virtual member here, so a subclass can change how weight is read or
        /// stored.
        /// </summary>
        public virtual decimal weight { get => doc.weight; set { doc.weight = value; } }
        public decimal weightPer { get => doc.weightPer; set { doc.weightPer = value; } }

        public string mtypeId { get => doc.mtypeId; set { doc.mtypeId = value; } }

        public string msizeId { get => doc.msizeId; set { doc.msizeId = value; } }

        public bool fob { get => doc.fob; set { doc.fob = value; } }

        public Nestable Nestable { get => doc.Nestable; set { doc.Nestable = value; } }

        public bool IsEditable => doc.IsEditable;

        public bool CalcCost { get => doc.CalcCost; set { doc.CalcCost = value; } }

        public bool NeedsValidation { get => doc.NeedsValidation; set { doc.NeedsValidation = value; } }

        public string grade { get => doc.grade; set { doc.grade = value; } }

        public string size { get => doc.size; set { doc.size = value; } }

        public string type { get => doc.type; set { doc.type = value; } }

        public int length { get => doc.length; set { doc.length = value; } }

        public int quan { get => doc.quan; set { doc.quan = value; } }

        public bool HasErrors => doc.HasErrors;

        public bool IsFob => doc.IsFob;

        public bool IsAncillary { get => doc.IsAncillary; set { doc.IsAncillary = value; } }

        /// <summary>
        /// Returns the document's own BusyTasks object, so callers see its pending work as it
        /// happens.
        /// </summary>
        public BusyTasks Processing => doc.Processing;

        public bool IsFieldLabor { get => doc.IsFieldLabor; set { doc.IsFieldLabor = value; } }

        public bool IsShopLabor { get => doc.IsShopLabor; set { doc.IsShopLabor = value; } }

        public decimal fieldhours { get => doc.fieldhours; set { doc.fieldhours = value; } }

        public decimal hours { get => doc.hours; set { doc.hours = value; } }

        /// <summary>
        /// The Set methods hand their argument to the document's matching method. Any lookup or
        /// recalculation that follows happens there, not here.
        /// </summary>
        public void SetSize(string sizeAlias) => doc.SetSize(sizeAlias);

        public void SetType(string typeAlias) => doc.SetType(typeAlias);

        public void SetGrade(string grade) => doc.SetGrade(grade);

        public void SetTotalCost(decimal value) => doc.SetTotalCost(value);

        public void SetCostPer(decimal value) => doc.SetCostPer(value);

        /// <summary>
        /// Errors are stored per property name on the document; ClearError removes one name and
        /// ClearErrors removes all of them.
        /// </summary>
        public void SetError(string property, string error) => doc.SetError(property, error);

        public void ClearError(string property) => doc.ClearError(property);

        public void ClearErrors() => doc.ClearErrors();

        /// <summary>
        /// Returns the document's task unchanged. Callers must await it before they rely on the new
        /// quantity.
        /// </summary>
        public Task SetQuan(int q, ILocator loc) => doc.SetQuan(q, loc);

        public void SetCostDesig(costdesig desig) => doc.SetCostDesig(desig);
    }
}
