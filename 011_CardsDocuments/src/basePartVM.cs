/*
 * A view model for basePart documents, built on CalculationVM. It exposes the part's material,
 * labour, galvanizing and pricing fields as pass-throughs to doc, and forwards the error and
 * Set... methods the same way. The one property with extra behaviour is quanPer. Its setter writes
 * the value and then starts an async refresh, which updates the part's quantity through bidPartEX
 * and then tells the group through bidGroupEX, in that order.
 */
using Cards.Documents.Tools;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Documents;

public class basePartVM<T> : CalculationVM<T>, IBasePartVM where T : basePart
{
  public basePartVM(T model, ILocator locator)
      : base(model, locator)
  {
  }

  public basePartVM(ILocator locator)
      : base(locator)
  {
  }

  /// <summary>
  /// Adds no cases of its own, so every property name goes straight to the CalculationVM handling,
  /// including its "Calculation" check.
  /// </summary>
  protected override System.Action<ILocator> PropertyChangedAction(string property)
  {
    return base.PropertyChangedAction(property);
  }

  #region Material

  /// <summary>
  /// Read-only here, so any change to the text must go through doc or the Set... methods.
  /// </summary>
  public string Description => doc.Description;

  public costdesig costdesig
  {
    get => doc.costdesig;
    set => doc.costdesig = value;
  }

  public decimal costper
  {
    get => doc.costper;
    set => doc.costper = value;
  }

  public bool manualWeight
  {
    get => doc.manualWeight;
    set => doc.manualWeight = value;
  }

  public decimal? squarefeet
  {
    get => doc.squarefeet;
    set => doc.squarefeet = value;
  }

  public decimal totalcost
  {
    get => doc.totalcost;
    set => doc.totalcost = value;
  }

  public decimal weight
  {
    get => doc.weight;
    set => doc.weight = value;
  }

  public decimal weightPer
  {
    get => doc.weightPer;
    set => doc.weightPer = value;
  }

  public string mtypeId
  {
    get => doc.mtypeId;
    set => doc.mtypeId = value;
  }

  public string msizeId
  {
    get => doc.msizeId;
    set => doc.msizeId = value;
  }

  public Nestable Nestable
  {
    get => doc.Nestable;
    set => doc.Nestable = value;
  }

  /// <summary>
  /// Read-only view of doc's own editability, which this class does not enforce on any of its
  /// setters.
  /// </summary>
  public bool IsEditable => doc.IsEditable;

  public bool CalcCost
  {
    get => doc.CalcCost;
    set => doc.CalcCost = value;
  }

  public bool NeedsValidation
  {
    get => doc.NeedsValidation;
    set => doc.NeedsValidation = value;
  }

  public string grade
  {
    get => doc.grade;
    set => doc.grade = value;
  }

  public string size
  {
    get => doc.size;
    set => doc.size = value;
  }

  public string type
  {
    get => doc.type;
    set => doc.type = value;
  }

  public int length
  {
    get => doc.length;
    set => doc.length = value;
  }

  public int quan
  {
    get => doc.quan;
    set => doc.quan = value;
  }

  public bool HasErrors => doc.HasErrors;

  public string Classification
  {
    get => doc.Classification;
    set => doc.Classification = value;
  }

  /// <summary>
  /// Overrides the base display text with the part document's own DisplayDescription.
  /// </summary>
  public override string DisplayDescription => doc.DisplayDescription;

  #endregion

  #region BasePart

  public string DisplayMark => doc.DisplayMark;

  public decimal fieldhours
  {
    get => doc.fieldhours;
    set => doc.fieldhours = value;
  }

  public HoursType fieldhoursType
  {
    get => doc.fieldhoursType;
    set => doc.fieldhoursType = value;
  }

  public bool FieldLaborReadOnly => doc.FieldLaborReadOnly;

  public decimal fieldMinPer
  {
    get => doc.fieldMinPer;
    set => doc.fieldMinPer = value;
  }

  public MinutesOT FieldMinutesOT
  {
    get => doc.FieldMinutesOT;
    set => doc.FieldMinutesOT = value;
  }

  public string finish
  {
    get => doc.finish;
    set => doc.finish = value;
  }

  public decimal galvanize
  {
    get => doc.galvanize;
    set => doc.galvanize = value;
  }

  public decimal galvanizeTotal
  {
    get => doc.galvanizeTotal;
    set => doc.galvanizeTotal = value;
  }

  public bool galvLoose
  {
    get => doc.galvLoose;
    set => doc.galvLoose = value;
  }

  public decimal grandtotal
  {
    get => doc.grandtotal;
    set => doc.grandtotal = value;
  }

  public decimal hours
  {
    get => doc.hours;
    set => doc.hours = value;
  }

  public HoursType hoursType
  {
    get => doc.hoursType;
    set => doc.hoursType = value;
  }

  public bool IsFieldLabor
  {
    get => doc.IsFieldLabor;
    set => doc.IsFieldLabor = value;
  }

  public bool IsShopLabor
  {
    get => doc.IsShopLabor;
    set => doc.IsShopLabor = value;
  }

  public string mark
  {
    get => doc.mark;
    set => doc.mark = value;
  }

  public decimal minPer
  {
    get => doc.minPer;
    set => doc.minPer = value;
  }

  public string notes
  {
    get => doc.notes;
    set => doc.notes = value;
  }

  public int quanPer
  {
    // Unlike every other setter in this class, this one also starts a quantity refresh.
    get => doc.quanPer;
    set
    {
      doc.quanPer = value;
      // The refresh is not awaited, so the setter returns when the first awaited call yields,
      // before the part and group updates have finished.
      RefreshQuan(value);
    }
  }

  /// <summary>
  /// UpdateQuan is awaited before OnquanChangedAsync starts, so the group handler runs only after
  /// the part's quantity update completes. Because the method is async void, callers cannot await
  /// it or see when it ends.
  /// </summary>
  private async void RefreshQuan(int value)
  {
    await bidPartEX.UpdateQuan(this, value, Locator);
    await bidGroupEX.OnquanChangedAsync(this, Locator);
  }

  public string reference
  {
    get => doc.reference;
    set => doc.reference = value;
  }

  public bool shipLoose
  {
    get => doc.shipLoose;
    set => doc.shipLoose = value;
  }

  public bool ShopLaborReadOnly => doc.ShopLaborReadOnly;

  public MinutesOT ShopMinutesOT
  {
    get => doc.ShopMinutesOT;
    set => doc.ShopMinutesOT = value;
  }

  #endregion

  public bool IsAncillary
  {
    get => doc.IsAncillary;
    set => doc.IsAncillary = value;
  }

  /// <summary>
  /// Shows the same number as grandtotal, with no rounding or other change in this class.
  /// </summary>
  public decimal DisplayPrice => doc.grandtotal;

  public BusyTasks Processing => doc.Processing;

  public void ClearError(string property)
  {
    doc.ClearError(property);
  }

  public void ClearErrors()
  {
    doc.ClearErrors();
  }

  /// <summary>
  /// Goes through doc's SetCostPer instead of the costper property setter.
  /// </summary>
  public void SetCostPer(decimal value)
  {
    doc.SetCostPer(value);
  }

  public void SetError(string property, string error)
  {
    doc.SetError(property, error);
  }

  public void SetGrade(string grade)
  {
    doc.SetGrade(grade);
  }

  public void SetSize(string sizeAlias)
  {
    doc.SetSize(sizeAlias);
  }

  public void SetTotalCost(decimal value)
  {
    doc.SetTotalCost(value);
  }

  public void SetType(string typeAlias)
  {
    doc.SetType(typeAlias);
  }

  /// <summary>
  /// Returns doc's task unchanged, so the caller decides whether to await it.
  /// </summary>
  public System.Threading.Tasks.Task RecalculateQuan()
  {
    return doc.RecalculateQuan();
  }

  public void UpdateCalculation(ILocator loc)
  {
    doc.UpdateCalculation(loc);
  }

  /// <summary>
  /// Forwards to doc and returns its task. Unlike the quanPer setter, it does not call
  /// bidPartEX.UpdateQuan or bidGroupEX.OnquanChangedAsync.
  /// </summary>
  public Task SetQuan(int q, ILocator loc)
  {
    return doc.SetQuan(q, loc);
  }

  public void SetCostDesig(costdesig desig)
  {
    doc.SetCostDesig(desig);
  }
}
