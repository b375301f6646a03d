/*
 * Prospect editor fixed to the Vendor business type, titled with the current prospect's name.
 */
namespace DorriRio.Jobs;

using System.Linq.Expressions;
using Cards.Services;
using Calteto.Repository;
using Cards.Documents;
using MudBlazor;

public class VenderEditorViewModel : ProspectEditorViewModelBase
{
  public VenderEditorViewModel(BusinessFunctionService vs, ILocator loc) : base(vs, loc) { }
  protected override BusinessType BusinessType => BusinessType.Vendor;

  /// <summary>
  /// With no prospect the title reads "Vendors : ".
  /// </summary>
  public override string DisplayName => $"Vendors : {((prospect)Prospect)?.name}";

  /// <summary>
  /// DisplayName is computed, so it is re-raised whenever the current item changes.
  /// </summary>
  protected override void CurrentItemChanged()
  {
    base.CurrentItemChanged();
    RaisePropertyChanged(nameof(DisplayName));
  }

}
