/*
 * View model that adds nothing to CardsViewModelBase; its constructor only hands the locator to
 * the base class.
 */
namespace DorriRio.Inventory;

using Cards.Documents;
using Cards.Graph;
using DevExpress.Xpf.Grid;
using Dorririo.UI;
using Calteto.Repository;
using Dorririo.ViewModels;
using Cards.Services;
using Calteto.Tools;
using System.Reactive.Linq;

public class AddInventoryViewModel : CardsViewModelBase
{
  public AddInventoryViewModel(ILocator loc) : base(loc) { }
}
