/*
 * View model with no members of its own beyond passing the locator to its base.
 */
namespace DorriRio.Jobs.Scope;

using Cards.Documents;
using DevExpress.Xpf.Grid;
using Dorririo.UI;
using Calteto.Repository;
using Dorririo.ViewModels;

public class JobScopeViewModel : CardsViewModelBase
{
  public JobScopeViewModel(ILocator loc) : base(loc) { }

}
