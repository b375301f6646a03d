/*
 * A generic view model over an ICalculation document. Nearly every property reads and writes the
 * matching member of doc, with no state of its own. The shared logic is in PropertyChangedAction:
 * a change to "Calculation" runs the CalculationChanged hook before the base handler's action is
 * returned. Setting ActiveNow writes IsActive, raises its own notification and then calls the
 * ActiveNowChanged hook. Subclasses such as basePartVM and basePriceVM add their own pass-through
 * members and can override these two hooks.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public class CalculationVM<T> : DocumentVM<T>, ICalculationVM where T : ICalculation
{
  public CalculationVM(T doc, ILocator loc) : base(doc, loc)
  {

  }
  public CalculationVM(ILocator loc) : base(loc)
  {

  }

  protected override Action<ILocator> PropertyChangedAction(string property)
  {
    switch (property)
    {
      // The match is exact and case-sensitive, so only the literal property name "Calculation"
      // runs the hook. Every property name, including this one, still goes on to the base action.
      case "Calculation":
        CalculationChanged();
        break;
    }
    return base.PropertyChangedAction(property);
  }

  /// <summary>
  /// Empty here, so a change to Calculation does nothing extra unless a subclass overrides this.
  /// </summary>
  protected virtual void CalculationChanged()
  {

  }

  #region Fob

  public virtual BidCalculation Calculation { get => doc.Calculation; set => doc.Calculation = value; }

  public bool IsActive { get => doc.IsActive; set => doc.IsActive = value; }

  public bool fob { get => doc.fob; set => doc.fob = value; }

  /// <summary>
  /// Unlike fob, which returns the stored flag, this value is worked out by BidCalculationEX from
  /// this view model and the locator, so the two can differ.
  /// </summary>
  public bool IsFob => BidCalculationEX.IsFob(this, Locator);

  #endregion

  #region Galvanized

  public AUTO Galvanized { get => doc.Galvanized; set => doc.Galvanized = value; }

  #endregion

  #region Hierarichal

  public double sortNumber { get => doc.sortNumber; set => doc.sortNumber = value; }

  public string parentId { get => doc.parentId; set => doc.parentId = value; }

  public string PathName => doc.PathName;

  public string HierarchyId { get => doc.HierarchyId; set => doc.HierarchyId = value; }

  #endregion

  #region JobScope

  public bool NewLine { get => doc.NewLine; set => doc.NewLine = value; }

  public bool NewParagraph { get => doc.NewParagraph; set => doc.NewParagraph = value; }

  public string PreScope { get => doc.PreScope; set => doc.PreScope = value; }

  public string PostScope { get => doc.PostScope; set => doc.PostScope = value; }

  public string Scope { get => doc.Scope; set => doc.Scope = value; }

  public bool NewLineExclusions { get => doc.NewLineExclusions; set => doc.NewLineExclusions = value; }

  public bool NewParagraphExclusions { get => doc.NewParagraphExclusions; set => doc.NewParagraphExclusions = value; }

  public string PreExclusions { get => doc.PreExclusions; set => doc.PreExclusions = value; }

  public string Exclusions { get => doc.Exclusions; set => doc.Exclusions = value; }

  public string PostExclusions { get => doc.PostExclusions; set => doc.PostExclusions = value; }

  public bool AutoCombineScope { get => doc.AutoCombineScope; set => doc.AutoCombineScope = value; }

  public bool IsOwnScope { get => doc.IsOwnScope; set => doc.IsOwnScope = value; }

  public bool IsScopeEmpty { get => doc.IsScopeEmpty; set => doc.IsScopeEmpty = value; }

  public bool IsExclusionsEmpty { get => doc.IsExclusionsEmpty; set => doc.IsExclusionsEmpty = value; }

  #endregion

  #region Rates

  public virtual BidRates Rates { get => doc.Rates; set => doc.Rates = value; }

  public bool ActiveNow
  {
    // The getter asks calculationEX about doc rather than returning IsActive, so after setting
    // true it can still read false.
    get => calculationEX.ActiveNow(doc, Locator);
    set
    {
      IsActive = value;
      RaisePropertyChanged(nameof(ActiveNow));
      // The hook runs after the change notification, so an override sees IsActive already updated.
      ActiveNowChanged(value);
    }
  }
  protected virtual void ActiveNowChanged(bool value)
  {

  }

  #endregion
}
