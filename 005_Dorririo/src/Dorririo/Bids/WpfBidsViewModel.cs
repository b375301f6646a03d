using System.Threading.Tasks;

using Cards.Documents;

using MudBlazor;

using Dorririo.UI;
using Dorririo.ViewModels.Bids;

using Calteto.Repository;

namespace DorriRio.Bids;

/// <summary>
/// Desktop <see cref="BidsViewModelBase"/>. Wrapper that delegates to
/// <see cref="BidsViewModel"/> for repository, notes, recalc, busy state and paste.
/// </summary>
public sealed class WpfBidsViewModel : BidsViewModelBase
{
    private readonly BidsViewModel _owner;
   
    public override IRepository Repository
    {
        get => _owner.Repository;
        // A null assignment is ignored, so the owner always keeps its current repository.
        set { if (value != null) _owner.Repository = value; }
    }

    /// <summary>
    /// Exposes the underlying document, so this is null whenever the owner has no current bid.
    /// </summary>
    public override bid? CurrentBid => _owner.CurrentBid?.doc;
    public override DocumentSet<bidNote> Notes => _owner.Notes;
    public override bidNote? CurrentNote
    {
        get => _owner.CurrentNote;
        set => _owner.CurrentNote = value;
    }

    public override bool CanCreateBids => _owner.CanCreate;

    protected override Task RecalcCurrentBidCoreAsync() => _owner.RecalcCurrentBidAsync();

    protected override Task CopyTextToClipboardAsync(string text)
    {
        // Completes synchronously, because setting clipboard text is a blocking call.
        Locator.ClipboardService().SetText(text);
        return Task.CompletedTask;
    }

    protected override Task RunBusy(System.Func<Task> action) => _owner.InvokeBusy(action);

    protected override void NotifyUi()
    {
        Notify();
        // Raises this wrapper's change notifications first, then asks the owner to refresh its own
        // bindings.
        _owner.NotifyFromShared();
    }

    /// <summary>Paste — delegate to the existing WPF helper.</summary>
    protected override Task PasteChildAsync(IBidItem? parent, IBidItem child) =>
        _owner.PasteToItemForShared(parent, child);

    /// <summary>
    /// The owner is shared and outlives this wrapper, so disposing it here would break other users
    /// of it.
    /// </summary>
    public override void Dispose()
    {
        // The shared BidsViewModel is not disposed here.
    }
}
