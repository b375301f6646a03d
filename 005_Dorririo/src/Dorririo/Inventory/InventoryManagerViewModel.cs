namespace DorriRio.Inventory;

using System.Reactive.Linq;
using Cards.Documents;
using Cards.Graph;
using CommunityToolkit.Mvvm.Messaging;
using Dorririo.UI;
using Calteto.Repository;
using Dorririo.ViewModels;
using DevExpress.Xpf.Grid;
using Cards.Services;
using DynamicData;
using Cards.Documents.Tools;
using STR = Cards.Messaging.DocumentMessages;
using Calteto.Tools;

public class InventoryManagerViewModel : CardsViewModelBase
{
  /// <summary>
  /// Only forwards the locator to CardsViewModelBase. All behaviour comes from the base class.
  /// </summary>
  public InventoryManagerViewModel(ILocator loc) : base(loc) { }
}
