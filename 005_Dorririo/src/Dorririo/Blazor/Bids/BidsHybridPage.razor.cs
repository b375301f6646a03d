/*
 * Renders a bid page as a hand-built Blazor component: a toolbar of icon buttons and menus, a line
 * with the bid number, name and price, four tab buttons and the panel for the chosen tab. Nearly
 * every toolbar action forwards to VM and turns into a completed task when VM is null. The page
 * cascades VM and its `_openEdits` collection to the panels below it. It also registers a commit
 * delegate with VM's FocusedEditors so open grid cells can be committed from outside the page:
 * `OnViewModelChanged` attaches that delegate, and `DetachEditor` (also run by `Dispose`) removes
 * it. Ctrl+S, "Revised Bid" and "New Bid" commit open cell edits before saving and stop when the
 * commit fails.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Cards.Documents;
using DorriRio.Bids;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Dorririo.UI.Components.BidComponents;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Bid page: toolbar, summary line and tabbed panels for the current bid.
/// </summary>
public class BidsHybridPage : ViewModelComponentBase<BidsViewModel>
{
    /// <summary>
    /// Used only by `ShowItemInfo`, to open the item info dialog.
    /// </summary>
    [Inject] IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// Used only by `SaveFromKeyboard`, which passes it to `FocusedInputCommit.BeforeSave` along
    /// with `_openEdits`.
    /// </summary>
    [Inject] IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Handler for the toolbar Save button; it calls `VM.Save` directly, whereas the Ctrl+S path
    /// goes through `SaveFromKeyboard`. With a null VM the click does nothing.
    /// </summary>
    private Task SaveBid(MouseEventArgs _) => VM is not null ? VM.Save() : Task.CompletedTask;

    /// <summary>
    /// Commits any open cell editors first and aborts only on a `Failed` outcome; every other
    /// outcome goes on to `VM.SaveRevision`, which is called without awaiting.
    /// </summary>
    private async Task SaveRevision()
    {
        if (VM is null || await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;
        VM.SaveRevision();
    }

    /// <summary>
    /// Same commit-then-save order as `SaveRevision`, used by the "New Bid" item of the Save As
    /// menu; a `Failed` commit skips `VM.SaveAs`.
    /// </summary>
    private async Task SaveAs()
    {
        if (VM is null || await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;
        VM.SaveAs();
    }

    /// <summary>
    /// Opens the dialog only when the current item is an `IBidItem`; that pattern also rules out
    /// null. `VM.CopyToClipboardAsync` is handed to the dialog as a callback. The "Item Info" menu
    /// entry is disabled under the same condition.
    /// </summary>
    private Task ShowItemInfo() =>
        VM?.CurrentItem is IBidItem item
            ? BidItemInfoDialog.ShowAsync(DialogService, item, VM.CopyToClipboardAsync)
            : Task.CompletedTask;

    /// <summary>
    /// These one-line wrappers give each action a `Func&lt;Task&gt;` form for `Click` and
    /// `AddReportMenu`, and return a completed task when VM is null so a click never throws.
    /// </summary>
    private Task PasteBid() => VM is not null ? VM.PasteBid() : Task.CompletedTask;
    /// <summary>
    /// Proposal actions go through `VM.ProposalReportPrinter`, which exposes Preview, Print,
    /// SaveToPdf and Design.
    /// </summary>
    private Task PreviewProposal() => VM is not null ? VM.ProposalReportPrinter.Preview() : Task.CompletedTask;
    private Task PrintProposal() => VM is not null ? VM.ProposalReportPrinter.Print() : Task.CompletedTask;
    private Task SavePdfProposal() => VM is not null ? VM.ProposalReportPrinter.SaveToPdf() : Task.CompletedTask;
    private Task DesignProposal() => VM is not null ? VM.ProposalReportPrinter.Design() : Task.CompletedTask;

    /// <summary>
    /// Summary actions call methods on VM itself rather than a printer object, unlike the other
    /// three report groups.
    /// </summary>
    private Task PreviewSummary() => VM is not null ? VM.PreviewSummary() : Task.CompletedTask;
    private Task PrintSummary() => VM is not null ? VM.PrintSummary() : Task.CompletedTask;
    private Task SavePdfSummary() => VM is not null ? VM.SaveToPdfSummary() : Task.CompletedTask;
    private Task DesignSummary() => VM is not null ? VM.DesignSummary() : Task.CompletedTask;

    /// <summary>
    /// Takeoff actions go through `VM.TakeoffReportPrinter`, with the same four operations as the
    /// proposal printer.
    /// </summary>
    private Task PreviewTakeoff() => VM is not null ? VM.TakeoffReportPrinter.Preview() : Task.CompletedTask;
    private Task PrintTakeoff() => VM is not null ? VM.TakeoffReportPrinter.Print() : Task.CompletedTask;
    private Task SavePdfTakeoff() => VM is not null ? VM.TakeoffReportPrinter.SaveToPdf() : Task.CompletedTask;
    private Task DesignTakeoff() => VM is not null ? VM.TakeoffReportPrinter.Design() : Task.CompletedTask;

    /// <summary>
    /// Breakdown actions go through `VM.BidBreakdownPrinter`.
    /// </summary>
    private Task PreviewBreakdown() => VM is not null ? VM.BidBreakdownPrinter.Preview() : Task.CompletedTask;
    private Task PrintBreakdown() => VM is not null ? VM.BidBreakdownPrinter.Print() : Task.CompletedTask;
    private Task SavePdfBreakdown() => VM is not null ? VM.BidBreakdownPrinter.SaveToPdf() : Task.CompletedTask;
    private Task DesignBreakdown() => VM is not null ? VM.BidBreakdownPrinter.Design() : Task.CompletedTask;

    /// <summary>
    /// Wrapped so the "Map Directions" menu item can use the `Func&lt;Task&gt;` overload of `Click`
    /// and have its task awaited.
    /// </summary>
    private Task OpenMapDistance() => VM is not null ? VM.OpenMapDistance() : Task.CompletedTask;

    /// <summary>
    /// Handles only Ctrl chords; keys are compared case-insensitively, so a key value of "S" or "s"
    /// both save. For example, ctrlKey true with key "G" calls `VM.AddGroup`, while Ctrl with any
    /// other key, or any key without Ctrl, is ignored.
    /// </summary>
    private Task OnKeyDown(TKeyboardArgs args)
    {
        if (VM is null || !args.ctrlKey) return Task.CompletedTask;
        if (string.Equals(args.key, "s", StringComparison.OrdinalIgnoreCase))
            return SaveFromKeyboard();
        if (string.Equals(args.key, "g", StringComparison.OrdinalIgnoreCase))
        {
            VM.AddGroup();
            return Task.CompletedTask;
        }
        return Task.CompletedTask;
    }

    private async Task SaveFromKeyboard()
    {
        // Commit focused grid editors before saving; a veto skips the save.
        if (!await FocusedInputCommit.BeforeSave(JS, _openEdits)) return;
        // VM is checked again after the awaited commit rather than relying on the check made in
        // `OnKeyDown` before the await.
        if (VM is not null) await VM.Save();
    }

    // Open cell editors of the page's grids, registered with the VM as its editor host.
    private readonly Dorririo.UI.Components.Grid.SylanexOpenEdits _openEdits = new();
    /// <summary>
    /// The host that currently holds this page's registration; it is compared by reference with VM
    /// to decide whether to re-register.
    /// </summary>
    private IFocusedEditorHost? _editorHost;
    /// <summary>
    /// Kept so that `Unregister` receives the same delegate object that `Register` was given.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>>? _commitCells;

    /// <summary>
    /// Called when VM is replaced. If the new VM is the same object as the current host, nothing
    /// changes. Otherwise the old registration is removed first, then the commit delegate is
    /// registered with the new VM, so at most one host holds it at a time. A null VM leaves the
    /// page unregistered.
    /// </summary>
    protected override void OnViewModelChanged()
    {
        base.OnViewModelChanged();
        // This guard stops repeat calls with the same VM from registering the delegate a second
        // time.
        if (ReferenceEquals(_editorHost, VM)) return;
        DetachEditor();
        _editorHost = VM;
        if (_editorHost is null) return;
        _commitCells = CommitOpenCells;
        _editorHost.FocusedEditors.Register(_commitCells);
    }

    /// <summary>
    /// Called by the host to commit open cells. The work is run through `InvokeAsync` so
    /// `CommitAsync` executes on the component's dispatcher even when the host calls from
    /// elsewhere. The outcome is captured by the closure and is already set once the awaited
    /// `InvokeAsync` returns. It starts as the enum's default value.
    /// </summary>
    private async Task<FocusedCommitOutcome> CommitOpenCells()
    {
        FocusedCommitOutcome outcome = default;
        await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
        return outcome;
    }

    /// <summary>
    /// Unregisters only when both a host and a delegate exist, then clears both fields, so calling
    /// it again (for example from `Dispose` after a VM change) does nothing.
    /// </summary>
    private void DetachEditor()
    {
        if (_editorHost is not null && _commitCells is not null)
            _editorHost.FocusedEditors.Unregister(_commitCells);
        _editorHost = null;
        _commitCells = null;
    }

    /// <summary>
    /// The commit delegate is detached before base disposal, so the host no longer holds a callback
    /// into a disposed component.
    /// </summary>
    public override void Dispose()
    {
        DetachEditor();
        base.Dispose();
    }

    /// <summary>
    /// The tab order here matches the cases in `RenderTabBody`: index 0 shows `BidInfoPanel`, 1
    /// ("Prices") `BidTakeoffPanel`, 2 `BidNotesPanel` and 3 `BidTasksPanel`. `_activeTab` starts
    /// at 0, so the Info tab opens first.
    /// </summary>
    private static readonly string[] TabNames = ["Info", "Prices", "Notes", "Tasks"];
    private int _activeTab;

    /// <summary>
    /// Each icon constant is SVG markup handed to the Icon parameter of a button or menu. Some are
    /// bare path or group fragments, others are full svg elements with their own viewBox. Paths
    /// filled with currentColor take the surrounding CSS colour, while those with a fixed fill keep
    /// it.
    /// </summary>
    private const string SaveIcon =
        "<path fill=\"#2735F5\" d=\"M4.05,18.525 L4.05,20.925 L19.65,20.925 L19.65,18.525 z M6.225,0 L9.225,0 L9.225,6.075 L6.225,6.075 z M0,0 L3.975,0 L3.975,7.35 L19.65,7.35 L19.65,0 L23.775,0 L23.775,24 L0,24 z\" />";

    private const string SaveAsIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M9.0999898,25.900024L9.0999898,28.600006 26.500042,28.600006 26.500042,25.900024z M11.500018,5.2000122L14.899986,5.2000122 14.899986,12 11.500018,12z M4.500007,5.1000061L9.0000142,5.1000061 9.0000142,13.300018 26.600017,13.300018 26.600017,5.1000061 31.199999,5.1000061 31.199999,32 4.500007,32z M22.000034,0L26.600017,0 26.600017,3.6000061 25.000038,3.6000061 22.000034,3.6000061z M7.0000108,0L10.399979,0 10.399979,3.5 7.0000108,3.5z M0,0L4.3999704,0 4.3999704,3.6000061 3.0000049,3.6000061 3.0000049,26.900024 0,26.900024z\" /></svg>";

    private const string CreateIcon =
        "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";

    private const string RecalculateIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.572624,14.878349 L16.572624,17.88599 C17.458042,17.698502 17.900749,17.237589 17.900749,16.503256 17.900749,15.888708 17.458042,15.347073 16.572624,14.878349 z M1.6819987,14.044979 L9.8970003,17.370966 6.3769975,19.284967 C8.2400036,22.789972 11.896001,25.193962 16.141994,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687983 L29.466995,18.687983 C27.558001,24.216972 22.313997,28.208 16.141994,28.208 10.761998,28.208 6.0890031,25.17498 3.7130041,20.731012 L0,22.747004 z M15.611688,9.5973997 C15.221062,9.6755209 14.911166,9.8421783 14.682,10.097371 14.452833,10.352566 14.33825,10.662444 14.33825,11.027006 14.33825,11.412401 14.432,11.727488 14.6195,11.972264 14.807,12.217043 15.137729,12.464424 15.611688,12.71441 z M15.611688,6.7459998 L16.572624,6.7459998 16.572624,8.1209221 C17.666374,8.1521702 18.421583,8.2979956 18.838249,8.5583963 L18.838249,10.230176 C18.270542,9.8135338 17.515333,9.5895882 16.572624,9.5583401 L16.572624,13.159697 C17.718458,13.690917 18.502312,14.206512 18.924187,14.706484 19.346062,15.206455 19.556999,15.771527 19.556999,16.401699 19.556999,17.16728 19.293978,17.807869 18.767937,18.323465 18.241896,18.839062 17.510124,19.167168 16.572624,19.307785 L16.572624,21.003 15.611688,21.003 15.611688,19.370281 C14.455438,19.370281 13.515333,19.146334 12.791374,18.698444 L12.791374,16.956356 C13.109083,17.232382 13.540072,17.46414 14.084344,17.651628 14.628614,17.839117 15.137729,17.932863 15.611688,17.932863 L15.611688,14.456498 C14.382521,13.888823 13.586947,13.365415 13.224969,12.886275 12.862989,12.407136 12.682,11.839459 12.682,11.183248 12.682,10.40725 12.958041,9.7367153 13.510125,9.1716433 14.062208,8.6065722 14.762729,8.2667475 15.611688,8.1521702 z M16.141994,0 C21.460993,1.3985937E-07 26.084002,2.9670098 28.485001,7.3259869 L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815 C23.983004,5.3789964 20.351999,3.0140069 16.141994,3.0140066 11.653997,3.0140069 7.7980022,5.6860032 6.0520005,9.5189791 L2.8190002,9.5189791 C4.728003,3.9899893 9.9719973,1.3985937E-07 16.141994,0 z\" /></svg>";

    private const string AuditIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M30.49788,3.0910078L31.999873,4.4820083 14.811948,23.051016 5.3329883,12.811012 6.8339816,11.420011 14.811948,20.040014z M14.574,0C18.976962,-9.4518327E-08,22.927043,2.0010055,25.600997,5.1530112L24.241986,6.6220044 24.163007,6.6220044C21.862954,3.8280002 18.419955,2.0460189 14.574,2.0460192 7.6670061,2.0460189 2.0460241,7.7830141 2.0460244,14.835011 2.0460241,21.887985 7.6670061,27.624981 14.574,27.624981 21.480996,27.624981 27.101001,21.887985 27.101001,14.835011 27.101001,14.125996 27.041064,13.431997 26.92998,12.754995L28.617971,10.930992C28.954032,12.176993 29.148002,13.482992 29.148002,14.835011 29.148002,23.016004 22.610026,29.670999 14.574,29.670999 6.5379754,29.670999 0,23.016004 0,14.835011 0,6.6549939 6.5379754,-9.4518327E-08 14.574,0z\" /></svg>";

    private const string ToolsIcon =
        "<path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" />";

    private const string PrintIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M10,24L20,24 20,26 10,26z M10,20L22,20 22,22 10,22z M8,18L8,30 24,30 24,18z M28,10.400009C27.100006,10.400009 26.400024,11.100006 26.400024,12 26.400024,12.900009 27.100006,13.600006 28,13.600006 28.900024,13.600006 29.600006,12.900009 29.600006,12 29.600006,11.100006 28.900024,10.400009 28,10.400009z M2,8L30,8C31.100006,8,32,8.9000092,32,10L32,22C32,23.100006,31.100006,24,30,24L26,24 26,30C26,31.100006,25.100006,32,24,32L8,32C6.9000244,32,6,31.100006,6,30L6,24 2,24C0.90002441,24,0,23.100006,0,22L0,10C0,8.9000092,0.90002441,8,2,8z M8,0L24,0C25.100006,0,26,0.90000916,26,2L26,6 24,6 24,2 8,2 8,6 6,6 6,2C6,0.90000916,6.9000244,0,8,0z\" /></svg>";

    private const string CustomerIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";

    private const string FolderIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.5160018,7.0210069L32,7.0210069 26.112001,21.280001 2.2460016,21.280001z M0,0L9.2969996,0 11.158,4.0930236 26.091997,4.0930236 26.087999,5.3469933 6.3500015,5.3469933 0.46300124,21.280001 0,21.280001z\" /></svg>";

    private const string EmailIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M24.622986,7.7760085L28.311951,10.965983 32,14.155989 28.311951,17.345995 24.622986,20.535999 24.622986,16.44899 16.54895,16.44899 16.54895,11.763012 24.622986,11.763012z M0,1.7939777L5.3839722,7.0779795 11.36499,12.960004 17.345947,7.0779795 22.729004,1.7939777 22.729004,10.766002 15.252991,10.766002 15.252991,16.748001 0,16.748001z M1.3959961,0L11.464966,0 21.532959,0 16.448975,5.0839895 11.36499,10.168009 6.3799438,5.0839895z\" /></svg>";

    private const string MapIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M18.100006,22.199997C18.5,22.199997,21,23.100006,21,23.100006L21.100006,26.5 18.100006,25.399994z M27.800003,20.600006L27.800003,24.199997 22.400009,26.199997 22.400009,22.399994z M3.9000092,20.5L5.6999969,24 0.1000061,26.5 0.1000061,25.5z M10.800003,20.199997L17.100006,21.899994 17.100006,25C17.100006,24.800003,10.800003,22.699997,10.800003,22.699997z M31.900009,18.800003L31.900009,22.5 28.699997,23.899994 28.699997,20.199997z M18.300003,14.699997C19,14.699997,21,15.100006,21,15.100006L21,21.899994 18.199997,21z M9.6000061,14.100006L9.6999969,22.699997 6.9000092,23.600006 4.8000031,19.600006z M11,13.300003C14.300003,13.600006,17.100006,14.399994,17.100006,14.399994L17.100006,20.600006 11,19.100006z M27.800003,11.899994L27.800003,19.5 22.5,21.399994 22.5,14.5C22.5,14.399994,27.100006,12.100006,27.800003,11.899994z M9.6999969,10.600006L9.6999969,12.399994C9.6999969,12.399994,5.1000061,17.199997,4.1000061,18.600006L0.1000061,23.199997 0.1000061,19.5C0.1000061,19.699997,8.1000061,10.899994,9.6999969,10.600006z M10.900009,10.5C11.199997,10.699997,21.100006,12.399994,21.100006,12.399994L21.100006,14C20.5,13.800003,10.900009,12.199997,10.900009,12.199997z M31.900009,9.6999969L31.900009,17.5 28.699997,18.699997 28.699997,11.300003z M32,4.6000061L32,8.3999939 22.300003,13.300003 22.300003,11.899994C22.300003,11.899994,29.100006,7.6999969,32,4.6000061z M9.6999969,0.3999939L9.6999969,8.1000061C5,10.5,0,16.199997,0,16.199997L0,4z M10.900009,0.19999695L21.199997,4 21.199997,9.8000031 10.900009,8.1000061z M31.900009,0L31.900009,1.6000061C31.900009,1.6000061,25.699997,7.6999969,22.300003,9.1000061L22.300003,3.6999969z\" /></svg>";

    /// <summary>
    /// Always emits the root div. With no VM it shows only a "not loaded" message. Otherwise it
    /// wraps the page in two cascading values, VM and then `_openEdits`, so descendant panels can
    /// receive both. IsFixed tells Blazor these values will not change, so descendants are not
    /// subscribed for change notifications. The nested fragment starts its sequence numbers at 0
    /// again because every `RenderFragment` has its own sequence space.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bids-hybrid-root");
        if (VM is null)
        {
            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Class", "pa-4");
            builder.AddComponentParameter(4, "ChildContent", Text("Bid is not loaded."));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<CascadingValue<BidsViewModel>>(5);
            builder.AddComponentParameter(6, "Value", VM);
            builder.AddComponentParameter(7, "IsFixed", true);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(viewModelScope =>
            {
                viewModelScope.OpenComponent<CascadingValue<SylanexOpenEdits>>(0);
                viewModelScope.AddComponentParameter(1, "Value", _openEdits);
                viewModelScope.AddComponentParameter(2, "IsFixed", true);
                viewModelScope.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderPage);
                viewModelScope.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the page: a `TKeyboard` component wired to `OnKeyDown`, then the top bar, the tab
    /// strip and the tab body. Each section is in its own region so its helper can number sequences
    /// from 0 without clashing with the others.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-page");

        builder.OpenComponent<TKeyboard>(2);
        builder.AddComponentParameter(3, "KeyDown", EventCallback.Factory.Create<TKeyboardArgs>(this, OnKeyDown));
        builder.CloseComponent();

        builder.OpenRegion(4);
        RenderTopBar(builder);
        builder.CloseRegion();

        builder.OpenRegion(5);
        RenderTabs(builder);
        builder.CloseRegion();

        builder.OpenRegion(6);
        RenderTabBody(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Reached only through the branch of `BuildRenderTree` where VM was not null, which is what
    /// the `VM!` assertions below rely on. Each toolbar control gets its own fixed sequence number
    /// from 2 to 13, and `AddMenu` or `AddIconButton` wraps each one in a region.
    /// </summary>
    private void RenderTopBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-topbar");

        // Controls marked with markSave get a data-sylanex-save attribute. This appears to tag
        // them as save triggers for the grid's focused-edit handling, so clicking one is not
        // treated as an ordinary focus change.
        AddIconButton(builder, 2, SaveIcon, "Save (Ctrl+S)", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBid),
            color: Color.Primary, disabled: VM!.IsBusy, markSave: true);

        // The Save As menu and both of its items are marked with `markSave`, the same as the Save
        // button.
        AddMenu(builder, 3, items =>
        {
            AddMenuItem(items, 0, Click(SaveRevision), "Revised Bid", markSave: true);
            AddMenuItem(items, 1, Click(SaveAs), "New Bid", markSave: true);
        }, icon: SaveAsIcon, title: "Save As", dense: true, markSave: true);

        AddMenu(builder, 4, items =>
        {
            AddMenuItem(items, 0, Click(() => VM!.MakeJobFromBid()), "Make Job From Bid");
        }, icon: CreateIcon, title: "Create", dense: true);

        // Raw markup for a visual separator between the save and create group and the rest of the
        // toolbar.
        builder.AddMarkupContent(5, "<span class=\"bh-sep\"></span>");

        AddIconButton(builder, 6, RecalculateIcon, "Recalculate Bid", Click(() => VM!.MenuReCalcCurrentBid()));
        // Enabled only while `VM.CanMenuAuditCurrentBid` is true; the value is read at render
        // time.
        AddIconButton(builder, 7, AuditIcon, "Audit Bid", Click(() => VM!.MenuAuditCurrentBid()),
            disabled: !VM!.CanMenuAuditCurrentBid);

        AddMenu(builder, 8, items =>
        {
            AddMenuItem(items, 0, Click(() => VM!.CopyBid()), "Copy Current Bid");
            AddMenuItem(items, 1, Click(PasteBid), "Paste Copied Bid over Current Bid");
            AddMenuItem(items, 2, Click(() => VM!.ExportBid()), "Export Bid");
            AddMenuItem(items, 3, Click(() => VM!.CopyJobInfoToClipboard()), "Copy Job Info");
            // Disabled under the same test that `ShowItemInfo` uses, so the entry can only be
            // clicked when there is an `IBidItem` to show.
            AddMenuItem(items, 4, Click(ShowItemInfo), "Item Info", disabled: VM!.CurrentItem is not IBidItem);
        }, icon: ToolsIcon, title: "Tools", dense: true);

        AddMenu(builder, 9, items =>
        {
            AddReportMenu(items, 0, "Proposal", PreviewProposal, PrintProposal, SavePdfProposal, DesignProposal);
            // Only the Summary submenu gets a header fragment: the "Hide Zero Lines" checkbox
            // shown above its four actions.
            AddReportMenu(items, 1, "Summary", PreviewSummary, PrintSummary, SavePdfSummary, DesignSummary, RenderHideZeroLines);
            AddReportMenu(items, 2, "Takeoff", PreviewTakeoff, PrintTakeoff, SavePdfTakeoff, DesignTakeoff);
            AddReportMenu(items, 3, "Breakdown", PreviewBreakdown, PrintBreakdown, SavePdfBreakdown, DesignBreakdown);
        }, icon: PrintIcon, title: "Print", dense: true);

        AddMenu(builder, 10, items =>
        {
            AddMenuItem(items, 0, Click(() => VM!.AddCustomer()), "Add");
            AddMenuItem(items, 1, Click(() => VM!.EditCustomer()), "Edit");
            AddMenuItem(items, 2, Click(() => VM!.UpdateCustomer()), "Update");
        }, icon: CustomerIcon, title: "Customer", dense: true);

        // The inline style sets this button's colour directly instead of passing a Color value.
        AddIconButton(builder, 11, FolderIcon, "Open Folder", Click(() => VM!.OpenFolder()), style: "color: #e3a21a;");
        AddIconButton(builder, 12, EmailIcon, "Email", Click(() => VM!.Email()));

        AddMenu(builder, 13, items =>
        {
            AddMenuItem(items, 0, Click(() => VM!.OpenMap()), "Map Location");
            AddMenuItem(items, 1, Click(OpenMapDistance), "Map Directions");
            AddMenuItem(items, 2, Click(() => VM!.OpenMapCityHall()), "Map From City Hall");
        }, icon: MapIcon, title: "Map", dense: true, color: Color.Primary);

        // The spinner appears only while `VM.IsBusy` is true, which is also when the Save button
        // is disabled.
        if (VM!.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(14);
            builder.AddComponentParameter(15, "Indeterminate", true);
            builder.AddComponentParameter(16, "Size", Size.Small);
            builder.AddComponentParameter(17, "Class", "ml-2");
            builder.CloseComponent();
        }

        // The info block shows the bid number, name and price; when `CurrentBid` is null each span
        // renders an empty string.
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "bh-topbar-info");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "bh-bidnumber");
        builder.AddContent(22, VM!.CurrentBid?.number ?? string.Empty);
        builder.CloseElement();

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "bh-jobname");
        builder.AddContent(25, VM!.CurrentBid?.name ?? string.Empty);
        builder.CloseElement();

        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "bh-total");
        // The "C" format uses the current culture; for example, a `DisplayPrice` of 1234.5 under
        // en-US renders as "$1,234.50".
        builder.AddContent(28, VM!.CurrentBid?.DisplayPrice.ToString("C") ?? string.Empty);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a manual two-way binding: Value reads `VM.HideZeroLinesOnSummary` and ValueChanged
    /// writes the new value back. Because the callback is created with this component as receiver,
    /// the page re-renders after the change.
    /// </summary>
    private void RenderHideZeroLines(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Label", "Hide Zero Lines");
        builder.AddComponentParameter(2, "Value", VM!.HideZeroLinesOnSummary);
        builder.AddComponentParameter(3, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => VM!.HideZeroLinesOnSummary = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one button per entry in `TabNames`. The loop reuses sequences 3 to 9 on every pass,
    /// which Blazor allows inside a loop. An inactive tab's class is "bh-tab " with a trailing
    /// space, because the conditional part is null.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-tabs");
        builder.AddAttribute(2, "role", "tablist");
        for (var i = 0; i < TabNames.Length; i++)
        {
            // A per-iteration copy is required because the click lambda would otherwise capture
            // the single loop variable `i`. Without it, every button would set `_activeTab` to 4
            // (the value of `i` after the loop), which matches no case in `RenderTabBody`.
            var index = i;
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "role", "tab");
            builder.AddAttribute(6, "class", "bh-tab " + (_activeTab == index ? "active" : null));
            builder.AddAttribute(7, "aria-selected", _activeTab == index);
            // The callback is created with this component as receiver, so after the click the page
            // re-renders and `RenderTabBody` shows the newly chosen panel.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = index));
            builder.AddContent(9, TabNames[index]);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Each case uses its own sequence number, so changing tabs replaces the panel component
    /// instead of reusing it. Panels get no parameters here; the cascading VM and `_openEdits` from
    /// `BuildRenderTree` are in their scope. A value outside 0 to 3 would leave the body div empty.
    /// </summary>
    private void RenderTabBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-tabbody");
        switch (_activeTab)
        {
            case 0:
                builder.OpenComponent<BidInfoPanel>(2);
                builder.CloseComponent();
                break;
            case 1:
                builder.OpenComponent<BidTakeoffPanel>(3);
                builder.CloseComponent();
                break;
            case 2:
                builder.OpenComponent<BidNotesPanel>(4);
                builder.CloseComponent();
                break;
            case 3:
                builder.OpenComponent<BidTasksPanel>(5);
                builder.CloseComponent();
                break;
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Both `Click` overloads create the callback with this component as receiver, so it re-renders
    /// after the handler runs; with the `Func&lt;Task&gt;` overload, that happens after the
    /// returned task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action action) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, action);

    private EventCallback<MouseEventArgs> Click(Func<Task> action) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// Wraps a plain string as a `RenderFragment` for ChildContent parameters; it captures only the
    /// string, so it can be static.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Builds one report entry inside the Print menu as a nested `MudMenu` labelled with text
    /// instead of an icon. The optional header goes at sequence 0, ahead of the Preview, Print,
    /// Save PDF and Design items at 1 to 4.
    /// </summary>
    private void AddReportMenu(RenderTreeBuilder builder, int sequence, string label,
        Func<Task> preview, Func<Task> print, Func<Task> savePdf, Func<Task> design, RenderFragment? header = null) =>
        AddMenu(builder, sequence, items =>
        {
            if (header is not null)
                items.AddContent(0, header);
            AddMenuItem(items, 1, Click(preview), "Preview");
            AddMenuItem(items, 2, Click(print), "Print");
            AddMenuItem(items, 3, Click(savePdf), "Save PDF");
            AddMenuItem(items, 4, Click(design), "Design");
        }, label: label);

    /// <summary>
    /// Each menu sits in its own region, so the fixed inner sequences 0 to 7 stay unique whichever
    /// outer sequence the caller passes. Optional parameters are added only when given, so
    /// `MudMenu` keeps its own defaults otherwise.
    /// </summary>
    private static void AddMenu(RenderTreeBuilder builder, int sequence, RenderFragment content,
        string? icon = null, string? title = null, string? label = null, bool dense = false,
        Color? color = null, bool markSave = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        if (icon is not null)
            builder.AddComponentParameter(1, "Icon", icon);
        if (label is not null)
            builder.AddComponentParameter(2, "Label", label);
        if (title is not null)
            builder.AddComponentParameter(3, "Title", title);
        if (dense)
            builder.AddComponentParameter(4, "Dense", true);
        if (color.HasValue)
            builder.AddComponentParameter(5, "Color", color.Value);
        if (markSave)
            builder.AddComponentParameter(6, "data-sylanex-save", "true");
        builder.AddComponentParameter(7, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// `disabled` is nullable so the Disabled parameter is added only when a caller sets it;
    /// otherwise the item's default applies. A region keeps inner sequences 0 to 4 separate between
    /// calls.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick,
        string text, bool markSave = false, bool? disabled = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "OnClick", onClick);
        if (disabled.HasValue)
            builder.AddComponentParameter(2, "Disabled", disabled.Value);
        if (markSave)
            builder.AddComponentParameter(3, "data-sylanex-save", "true");
        builder.AddComponentParameter(4, "ChildContent", Text(text));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same pattern as `AddMenu`: a region per button and optional parameters added only when set.
    /// The icon, click callback and title are always passed.
    /// </summary>
    private static void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, string title,
        EventCallback<MouseEventArgs> onClick, Color? color = null, bool? disabled = null, string? style = null,
        bool markSave = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        if (color.HasValue)
            builder.AddComponentParameter(2, "Color", color.Value);
        if (style is not null)
            builder.AddComponentParameter(3, "Style", style);
        if (disabled.HasValue)
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        builder.AddComponentParameter(5, "OnClick", onClick);
        builder.AddComponentParameter(6, "Title", title);
        if (markSave)
            builder.AddComponentParameter(7, "data-sylanex-save", "true");
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
