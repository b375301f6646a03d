/*
 * Drives the bid editor page: once the bid number route parameter is set, it asks the view model
 * to load that bid, then draws a toolbar, a header with number, price and name, and a tab strip
 * whose panels are filled by child components. The view model, a shared open-edits tracker and the
 * current bid are handed down to those children as cascading values, so each tab works on the same
 * state. Every toolbar and menu action is a thin wrapper around a view-model call. The save paths
 * first commit any pending field edit and stop if that commit fails. The Save As and Revision
 * paths then navigate to the bid number they return. The active tab index is kept both in the view
 * model and in the optional cascaded grid state, so returning to the page restores the last tab.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.BidComponents;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Shell;
using Dorririo.UI.ViewModels;
using Calteto.Blazor;
using Calteto.Tools;

namespace Dorririo.UI.Pages
{
	/// <summary>
	/// Page for editing a bid/estimate.
	/// Loads the bid data on page entry and offers Save As, Revision, Preview, and Save PDF.
	/// </summary>
	[Authorize]
	[Route("/bid/{bidno}")]
	public class BidsPage : InjectedViewModelComponentBase<BidsViewModel>
	{
		/// <summary>
		/// Tab indexes are positional: MudTabs matches ActivePanelIndex by panel order, so these
		/// values must follow the order in which RenderTabs adds the panels, Info first and Tasks
		/// last. OnTabChanged and the panel bodies compare against them.
		/// </summary>
		public const int TabInfo = 0;
		public const int TabPrices = 1;
		public const int TabEmails = 2;
		public const int TabNotes = 3;
		public const int TabTasks = 4;

		/// <summary>
		/// Injected services are declared required, so the component cannot be built in code
		/// without them; the framework assigns them before any lifecycle method runs.
		/// </summary>
		[Inject] public required ISnackbar Snackbar { get; set; }
		[Inject] public required NavigationManager Navigation { get; set; }
		[Inject] public required IJSRuntime JS { get; set; }
		[Inject] public required IDialogService DialogService { get; set; }

		/// <summary>
		/// Route value taken from the page URL; it is compared case-insensitively against the
		/// loaded bid's number to decide whether a reload is needed.
		/// </summary>
		[Parameter] public string? Bidno { get; set; }

		/// <summary>
		/// Supplied by an enclosing component when one exists, and otherwise null; every use below
		/// checks for null first. It holds the inner tab index across visits to this page.
		/// </summary>
		[CascadingParameter] public TabGridState? GridState { get; set; }

		/// <summary>
		/// Read on every render, so the save button and the busy spinner follow the view model's
		/// state at that moment.
		/// </summary>
		private bool IsBusy => VM.IsBusy;
		/// <summary>
		/// One tracker per page instance, cascaded to descendants with IsFixed; editors register
		/// their pending edits here, and every save path commits through it before writing the bid.
		/// </summary>
		private readonly SylanexOpenEdits _openEdits = new();

		/// <summary>
		/// Header strip colours: the background follows the MudBlazor app-bar palette variable, so
		/// it changes with the theme.
		/// </summary>
		private string StackStyle => "background-color: var(--mud-palette-appbar-background); color:lightgray";

		/// <summary>
		/// Runs whenever route or cascading parameters change. With no bid number nothing happens.
		/// If the view model already holds a bid with the same number (e.g. "b-100" vs "B-100"),
		/// the load is skipped and only the tab index is restored from GridState. This stops
		/// re-renders from the parent from reloading the bid and discarding unsaved edits.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			if (Bidno.IsEmpty()) return;

			bid current = VM.CurrentBid;
			if (current != null && string.Equals(current.number, Bidno, StringComparison.OrdinalIgnoreCase))
			{
				if (GridState != null) VM.ActiveTabIndex = GridState.InnerTabIndex;
				return;
			}

			await LoadBid();
		}

		/// <summary>
		/// Handler for the Retry button shown when a load fails; it repeats the same two-step load.
		/// </summary>
		private Task RetryLoad() => LoadBid();

		/// <summary>
		/// Calls LoadAsync before loading the numbered bid, so that load runs after whatever
		/// LoadAsync sets up. Restoring the tab index last means the tab chosen on an earlier visit
		/// is shown once the bid is present.
		/// </summary>
		private async Task LoadBid()
		{
			if (Bidno.IsEmpty()) return;

			await VM.LoadAsync();
			await VM.LoadBidByNumberAsync(Bidno);
			if (GridState != null) VM.ActiveTabIndex = GridState.InnerTabIndex;
		}

		/// <summary>
		/// A failed commit of the focused edit aborts the save, so a value that could not be
		/// committed is never silently dropped into a save. Any other outcome continues to
		/// VM.SaveAsync.
		/// </summary>
		private async Task SaveBid(MouseEventArgs _)
		{
			if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
			await VM.SaveAsync();
		}

		/// <summary>
		/// Opens the info dialog only when the takeoff's current item is an IBidItem; otherwise it
		/// returns a completed task and does nothing. The menu entry is disabled in that same case.
		/// The dialog receives the view model's clipboard method so it can copy values.
		/// </summary>
		private Task ShowItemInfo()
		{
			IBidItem itm = VM.Takeoff.CurrentItem as IBidItem;
			if (itm == null) return Task.CompletedTask;

			return BidItemInfoDialog.ShowAsync(
							DialogService,
							itm,
							VM.CopyToClipboardAsync);
		}

		/// <summary>
		/// The toolbar handlers below forward straight to the view model; any checks, errors and
		/// busy state are handled there.
		/// </summary>
		private Task CopyJobInfo() => VM.CopyJobInfoToClipboardAsync();

		private Task RecalcBid() => VM.RecalcCurrentBidAsync();

		private Task MakeJobFromBid() => VM.CreateJobFromBidAsync();

		private void CopyBid() => VM.CopyBid();
		
		private Task PasteBid() => VM.PasteBidAsync();

		private Task ExportBid() => VM.ExportBidAsync();

		private void UpdateCustomer() => VM.UpdateCustomer();

		private Task EmailBid() => VM.EmailAsync();

		private Task OpenMap() => VM.OpenMapAsync();

		private Task OpenMapDistance() => VM.OpenMapDistanceAsync();

		private Task OpenMapCityHall() => VM.OpenMapCityHallAsync();

		/// <summary>
		/// Save As — clone the currently displayed bid with a new number, save it, and
		/// navigate to the new bid's page.
		/// </summary>
		private async Task SaveAs()
		{
			// Same commit guard as SaveBid. Navigation happens only when a non-empty number comes
			// back, so a cancelled or failed Save As leaves the page where it is. With forceLoad
			// false the route changes inside the app, and replace false adds a browser history
			// entry. If the view model already holds a bid with the new number,
			// OnParametersSetAsync then skips reloading it.
			if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
			string newNumber = await VM.SaveAsAsync();
			if (newNumber.NotEmpty())
				Navigation.NavigateTo($"/bid/{newNumber}", forceLoad: false, replace: false);
		}

		/// <summary>
		/// Save Revision — save the current bid as a revision and navigate to the
		/// revised bid's page.
		/// </summary>
		private async Task SaveRevision()
		{
						// Mirrors SaveAs: commit pending edits, save as a revision, and move to
						// the returned number only when one is given.
						if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
			string newNumber = await VM.SaveRevisionAsync();
			if (newNumber.NotEmpty())
				Navigation.NavigateTo($"/bid/{newNumber}", forceLoad: false, replace: false);
		}

		/// <summary>
		/// Both report actions take the report kind captured by RenderReportMenu, so one pair of
		/// methods serves all four report menus.
		/// </summary>
		private Task PreviewReport(BidReportKind kind) => VM.PreviewReportAsync(kind);
		private Task SaveReportPdf(BidReportKind kind) => VM.SaveReportPdfAsync(kind);

		/// <summary>
		/// Keeps the view model and the cascaded grid state in step so the chosen tab survives
		/// leaving and re-entering the page. Choosing the Tasks tab runs FindTasksAsync every time
		/// it is selected, not just the first time.
		/// </summary>
		private async Task OnTabChanged(int index)
		{
			VM.ActiveTabIndex = index;
			if (GridState != null) GridState.InnerTabIndex = index;
			if (index == TabTasks) await VM.Tasks.FindTasksAsync();
		}

		/// <summary>
		/// Keyboard shortcuts for the bid editor, routed through
		/// <see cref="TKeyboard"/>. Ctrl+S saves the bid and Ctrl+G adds a group.
		/// </summary>
		private Task OnKeyDown(TKeyboardArgs args)
		{
			// Keys pressed without Ctrl are ignored. Key names are compared case-insensitively, so
			// "S" with Shift held still saves. Any other Ctrl combination falls through to a
			// completed task.
			if (!args.ctrlKey) return Task.CompletedTask;
			if (string.Equals(args.key, "s", StringComparison.OrdinalIgnoreCase))
				return SaveFromKeyboard();
			if (string.Equals(args.key, "g", StringComparison.OrdinalIgnoreCase))
			{
				VM.AddGroup();
				return Task.CompletedTask;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// The keyboard path uses FocusedInputCommit.BeforeSave with the JS runtime instead of
		/// calling CommitAsync directly, as the buttons do. The save runs only when BeforeSave
		/// returns true.
		/// </summary>
		private async Task SaveFromKeyboard()
		{
			if (!await FocusedInputCommit.BeforeSave(JS, _openEdits)) return;
			await VM.SaveAsync();
		}

		/// <summary>
		/// Builds the page from nested cascades: view model, then open-edits tracker, then current
		/// bid, with RenderPage at the centre. The first two are IsFixed because their instances
		/// never change for this component, so children don't subscribe to changes. The bid cascade
		/// is not fixed, so descendants re-render when CurrentBid changes.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
			{
				// The browser tab title is this fixed text followed by the route's bid number, so
				// it shows even before the bid has loaded.
				title.AddContent(2, "Dorririo Bid ");
				title.AddContent(3, Bidno);
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(4, "\r\n\r\n");

			// Sits at page level so its Ctrl shortcuts go to OnKeyDown whichever tab is active.
			builder.OpenComponent<TKeyboard>(5);
			builder.AddComponentParameter(6, "KeyDown", EventCallback.Factory.Create<TKeyboardArgs>(this, OnKeyDown));
			builder.CloseComponent();
			builder.AddMarkupContent(7, "\r\n\r\n");

			builder.OpenComponent<CascadingValue<BidsViewModel>>(8);
			builder.AddComponentParameter(9, "Value", VM);
			builder.AddComponentParameter(10, "IsFixed", true);
			builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(editsScope =>
			{
				editsScope.OpenComponent<CascadingValue<SylanexOpenEdits>>(12);
				editsScope.AddComponentParameter(13, "Value", _openEdits);
				editsScope.AddComponentParameter(14, "IsFixed", true);
				editsScope.AddComponentParameter(15, "ChildContent", (RenderFragment)(bidScope =>
				{
					bidScope.OpenComponent<CascadingValue<bid>>(16);
					bidScope.AddComponentParameter(17, "Value", VM.CurrentBid);
					bidScope.AddComponentParameter(18, "ChildContent", (RenderFragment)RenderPage);
					bidScope.CloseComponent();
				}));
				editsScope.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// After the toolbar and header, it chooses one of three bodies. With no bid and a load
		/// message, it shows an alert with a Retry button. With no bid and no message, it shows a
		/// loading text. With a bid, it shows the tabs. The message is checked first, so a failed
		/// load is never shown as still loading.
		/// </summary>
		private void RenderPage(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudToolBar>(19);
			builder.AddComponentParameter(20, "Style", "background-color: var(--mud-palette-surface);");
			builder.AddComponentParameter(21, "Dense", true);
			builder.AddComponentParameter(22, "Class", "px-1");
			builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderToolbar);
			builder.CloseComponent();
			builder.AddMarkupContent(204, "\r\n\r\n        ");

			builder.OpenComponent<MudStack>(205);
			builder.AddComponentParameter(206, "Spacing", 10);
			builder.AddComponentParameter(207, "Justify", (Justify?)Justify.FlexStart);
			builder.AddComponentParameter(208, "AlignItems", (AlignItems?)AlignItems.Baseline);
			builder.AddComponentParameter(209, "Row", true);
			builder.AddComponentParameter(210, "Class", "px-6 py-3");
			builder.AddComponentParameter(211, "Style", StackStyle);
			builder.AddAttribute(212, "ChildContent", (RenderFragment)RenderHeader);
			builder.CloseComponent();

			if (VM.CurrentBid == null && !string.IsNullOrEmpty(VM.LoadMessage))
			{
				builder.OpenElement(250, "div");
				builder.AddAttribute(251, "class", "pa-4");
				builder.AddAttribute(252, "role", "alert");
				builder.OpenComponent<MudText>(253);
				builder.AddComponentParameter(254, "Typo", Typo.body2);
				builder.AddAttribute(255, "ChildContent", (RenderFragment)(text => text.AddContent(256, VM.LoadMessage)));
				builder.CloseComponent();
				builder.AddMarkupContent(257, "\r\n                ");
				builder.OpenComponent<MudButton>(258);
				builder.AddComponentParameter(259, "Class", "mt-3");
				builder.AddComponentParameter(260, "Variant", Variant.Outlined);
				// Retry calls LoadBid again, which reloads through the view model; the body
				// changes once CurrentBid is set or LoadMessage changes.
				builder.AddComponentParameter(261, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryLoad));
				builder.AddAttribute(262, "ChildContent", (RenderFragment)(text => text.AddContent(263, "Retry")));
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (VM.CurrentBid == null)
			{
				builder.OpenComponent<MudText>(264);
				builder.AddComponentParameter(265, "Class", "pa-4");
				builder.AddComponentParameter(266, "Typo", Typo.body2);
				builder.AddAttribute(267, "ChildContent", (RenderFragment)(text => text.AddContent(268, "Loading bid...")));
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<MudTabs>(269);
				builder.AddComponentParameter(270, "Outlined", true);
				builder.AddComponentParameter(271, "Position", Position.Top);
				builder.AddComponentParameter(272, "Rounded", true);
				builder.AddComponentParameter(273, "Border", true);
				// The selected panel comes from the view model, and tab clicks go back through
				// OnTabChanged, so the view model stays the only place that holds the index.
				builder.AddComponentParameter(274, "ActivePanelIndex", VM.ActiveTabIndex);
				builder.AddComponentParameter(275, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnTabChanged));
				builder.AddAttribute(276, "ChildContent", (RenderFragment)RenderTabs);
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Lays out the toolbar buttons and menus in display order. Only the Save button is
		/// disabled while busy or when no bid is loaded; the other entries render the same either
		/// way. A spinner appears at the far right while the view model reports busy.
		/// </summary>
		private void RenderToolbar(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudIconButton>(24);
			builder.AddComponentParameter(25, "Icon", "<path fill=\"#2735F5\" d=\"M4.05,18.525 L4.05,20.925 L19.65,20.925 L19.65,18.525 z M6.225,0 L9.225,0 L9.225,6.075 L6.225,6.075 z M0,0 L3.975,0 L3.975,7.35 L19.65,7.35 L19.65,0 L23.775,0 L23.775,24 L0,24 z\" />");
			builder.AddComponentParameter(26, "Disabled", IsBusy || VM.CurrentBid == null);
			builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBid));
			builder.AddComponentParameter(28, "Title", "Save (Ctrl+S)");
			builder.AddComponentParameter(29, "AriaLabel", "Save");
			// The data-sylanex-save marker is put on every element that saves. It lets other code
			// identify save controls by this attribute.
			builder.AddComponentParameter(30, "data-sylanex-save", "true");
			builder.CloseComponent();
			builder.AddMarkupContent(31, "\r\n            ");

			// Save As menu: "Revised Bid" runs SaveRevision and "New Bid" runs SaveAs; both commit
			// open edits before saving and navigate to the returned number.
			builder.OpenComponent<MudMenu>(32);
			builder.AddComponentParameter(33, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,12.4V7l-4-4H5C3.89,3,3,3.9,3,5v14c0,1.1,0.89,2,2,2h7.4L21,12.4z M15,15c0,1.66-1.34,3-3,3s-3-1.34-3-3s1.34-3,3-3 S15,13.34,15,15z M6,6h9v4H6V6z M19.99,16.25l1.77,1.77L16.77,23H15v-1.77L19.99,16.25z M23.25,16.51l-0.85,0.85l-1.77-1.77 l0.85-0.85c0.2-0.2,0.51-0.2,0.71,0l1.06,1.06C23.45,16,23.45,16.32,23.25,16.51z\"/></g>");
			builder.AddComponentParameter(34, "Title", "Save As");
			builder.AddComponentParameter(35, "AriaLabel", "Save As");
			builder.AddComponentParameter(36, "data-sylanex-save", "true");
			builder.AddAttribute(37, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(38);
				menu.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRevision));
				menu.AddComponentParameter(40, "data-sylanex-save", "true");
				menu.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "Revised Bid")));
				menu.CloseComponent();
				menu.AddMarkupContent(43, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(44);
				menu.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAs));
				menu.AddComponentParameter(46, "data-sylanex-save", "true");
				menu.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "New Bid")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(49, "\r\n            ");

			builder.OpenComponent<MudMenu>(50);
			builder.AddComponentParameter(51, "Icon", "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>");
			builder.AddComponentParameter(52, "Title", "Create");
			builder.AddComponentParameter(53, "AriaLabel", "Create");
			builder.AddAttribute(54, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(55);
				menu.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MakeJobFromBid));
				menu.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, "Make Job From Bid")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(59, "\r\n            ");

			builder.OpenComponent<MudIconButton>(60);
			builder.AddComponentParameter(61, "Icon", "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.572624,14.878349 L16.572624,17.88599 C17.458042,17.698502 17.900749,17.237589 17.900749,16.503256 17.900749,15.888708 17.458042,15.347073 16.572624,14.878349 z M1.6819987,14.044979 L9.8970003,17.370966 6.3769975,19.284967 C8.2400036,22.789972 11.896001,25.193962 16.141994,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687983 L29.466995,18.687983 C27.558001,24.216972 22.313997,28.208 16.141994,28.208 10.761998,28.208 6.0890031,25.17498 3.7130041,20.731012 L0,22.747004 z M15.611688,9.5973997 C15.221062,9.6755209 14.911166,9.8421783 14.682,10.097371 14.452833,10.352566 14.33825,10.662444 14.33825,11.027006 14.33825,11.412401 14.432,11.727488 14.6195,11.972264 14.807,12.217043 15.137729,12.464424 15.611688,12.71441 z M15.611688,6.7459998 L16.572624,6.7459998 16.572624,8.1209221 C17.666374,8.1521702 18.421583,8.2979956 18.838249,8.5583963 L18.838249,10.230176 C18.270542,9.8135338 17.515333,9.5895882 16.572624,9.5583401 L16.572624,13.159697 C17.718458,13.690917 18.502312,14.206512 18.924187,14.706484 19.346062,15.206455 19.556999,15.771527 19.556999,16.401699 19.556999,17.16728 19.293978,17.807869 18.767937,18.323465 18.241896,18.839062 17.510124,19.167168 16.572624,19.307785 L16.572624,21.003 15.611688,21.003 15.611688,19.370281 C14.455438,19.370281 13.515333,19.146334 12.791374,18.698444 L12.791374,16.956356 C13.109083,17.232382 13.540072,17.46414 14.084344,17.651628 14.628614,17.839117 15.137729,17.932863 15.611688,17.932863 L15.611688,14.456498 C14.382521,13.888823 13.586947,13.365415 13.224969,12.886275 12.862989,12.407136 12.682,11.839459 12.682,11.183248 12.682,10.40725 12.958041,9.7367153 13.510125,9.1716433 14.062208,8.6065722 14.762729,8.2667475 15.611688,8.1521702 z M16.141994,0 C21.460993,1.3985937E-07 26.084002,2.9670098 28.485001,7.3259869 L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815 C23.983004,5.3789964 20.351999,3.0140069 16.141994,3.0140066 11.653997,3.0140069 7.7980022,5.6860032 6.0520005,9.5189791 L2.8190002,9.5189791 C4.728003,3.9899893 9.9719973,1.3985937E-07 16.141994,0 z\" /></svg>");
			builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RecalcBid));
			builder.AddComponentParameter(63, "Title", "Recalculate Bid");
			builder.AddComponentParameter(64, "AriaLabel", "Recalculate Bid");
			builder.CloseComponent();
			builder.AddMarkupContent(65, "\r\n            ");

			builder.OpenComponent<MudMenu>(66);
			builder.AddComponentParameter(67, "Icon", "<path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" />");
			builder.AddComponentParameter(68, "Title", "Tools");
			builder.AddComponentParameter(69, "AriaLabel", "Tools");
			builder.AddAttribute(70, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(71);
				menu.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyBid));
				menu.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, "Copy Current Bid")));
				menu.CloseComponent();
				menu.AddMarkupContent(75, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(76);
				menu.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PasteBid));
				menu.AddAttribute(78, "ChildContent", (RenderFragment)(text => text.AddContent(79, "Paste Copied Bid over Current Bid")));
				menu.CloseComponent();
				menu.AddMarkupContent(80, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(81);
				menu.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportBid));
				menu.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, "Export Bid")));
				menu.CloseComponent();
				menu.AddMarkupContent(85, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(86);
				menu.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyJobInfo));
				menu.AddAttribute(88, "ChildContent", (RenderFragment)(text => text.AddContent(89, "Copy Job Info")));
				menu.CloseComponent();
				menu.AddMarkupContent(90, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(91);
				menu.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowItemInfo));
				// Evaluated at render time, so the entry becomes enabled once a re-render happens
				// after an IBidItem is selected in the takeoff.
				menu.AddComponentParameter(93, "Disabled", !(VM.Takeoff.CurrentItem is IBidItem));
				menu.AddAttribute(94, "ChildContent", (RenderFragment)(text => text.AddContent(95, "Item Info")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(96, "\r\n            ");

			builder.OpenComponent<MudMenu>(97);
			builder.AddComponentParameter(98, "Icon", "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M10,24L20,24 20,26 10,26z M10,20L22,20 22,22 10,22z M8,18L8,30 24,30 24,18z M28,10.400009C27.100006,10.400009 26.400024,11.100006 26.400024,12 26.400024,12.900009 27.100006,13.600006 28,13.600006 28.900024,13.600006 29.600006,12.900009 29.600006,12 29.600006,11.100006 28.900024,10.400009 28,10.400009z M2,8L30,8C31.100006,8,32,8.9000092,32,10L32,22C32,23.100006,31.100006,24,30,24L26,24 26,30C26,31.100006,25.100006,32,24,32L8,32C6.9000244,32,6,31.100006,6,30L6,24 2,24C0.90002441,24,0,23.100006,0,22L0,10C0,8.9000092,0.90002441,8,2,8z M8,0L24,0C25.100006,0,26,0.90000916,26,2L26,6 24,6 24,2 8,2 8,6 6,6 6,2C6,0.90000916,6.9000244,0,8,0z\" /></svg>");
			builder.AddComponentParameter(99, "Title", "Print");
			builder.AddComponentParameter(100, "AriaLabel", "Print");
			// The Print menu's content is built by RenderPrintMenu, whose sequence numbers fill
			// the range between 102 and 157, which is why the next sequence used here is 158.
			builder.AddAttribute(101, "ChildContent", (RenderFragment)RenderPrintMenu);
			builder.CloseComponent();
			builder.AddMarkupContent(158, "\r\n            ");

			builder.OpenComponent<MudMenu>(159);
			builder.AddComponentParameter(160, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>");
			builder.AddComponentParameter(161, "Title", "Customer");
			builder.AddComponentParameter(162, "AriaLabel", "Customer");
			builder.AddAttribute(163, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(164);
				menu.AddComponentParameter(165, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCustomer));
				menu.AddAttribute(166, "ChildContent", (RenderFragment)(text => text.AddContent(167, "Re-copy Customer Info")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(168, "\r\n            ");

			builder.OpenComponent<MudMenu>(169);
			builder.AddComponentParameter(170, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 4l-8 5-8-5V6l8 5 8-5v2z\"/>");
			builder.AddComponentParameter(171, "Title", "Email");
			builder.AddComponentParameter(172, "AriaLabel", "Email");
			builder.AddAttribute(173, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(174);
				menu.AddComponentParameter(175, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EmailBid));
				menu.AddAttribute(176, "ChildContent", (RenderFragment)(text => text.AddContent(177, "Compose Email")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(178, "\r\n            ");

			builder.OpenComponent<MudMenu>(179);
			builder.AddComponentParameter(180, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.5 3l-.16.03L15 5.1 9 3 3.36 4.9c-.21.07-.36.25-.36.48V20.5c0 .28.22.5.5.5l.16-.03L9 18.9l6 2.1 5.64-1.9c.21-.07.36-.25.36-.48V3.5c0-.28-.22-.5-.5-.5zM15 19l-6-2.11V5l6 2.11V19z\"/>");
			builder.AddComponentParameter(181, "Title", "Map");
			builder.AddComponentParameter(182, "AriaLabel", "Map");
			builder.AddAttribute(183, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(184);
				menu.AddComponentParameter(185, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMap));
				menu.AddAttribute(186, "ChildContent", (RenderFragment)(text => text.AddContent(187, "Map Location")));
				menu.CloseComponent();
				menu.AddMarkupContent(188, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(189);
				menu.AddComponentParameter(190, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMapDistance));
				menu.AddAttribute(191, "ChildContent", (RenderFragment)(text => text.AddContent(192, "Map Directions")));
				menu.CloseComponent();
				menu.AddMarkupContent(193, "\r\n                ");
				menu.OpenComponent<MudMenuItem>(194);
				menu.AddComponentParameter(195, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMapCityHall));
				menu.AddAttribute(196, "ChildContent", (RenderFragment)(text => text.AddContent(197, "Map From City Hall")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(198, "\r\n            ");

			// The spacer pushes the busy spinner to the right end of the toolbar.
			builder.OpenComponent<MudSpacer>(199);
			builder.CloseComponent();
			if (IsBusy)
			{
				builder.OpenComponent<MudProgressCircular>(200);
				builder.AddComponentParameter(201, "Indeterminate", true);
				builder.AddComponentParameter(202, "Size", Size.Small);
				builder.AddComponentParameter(203, "Class", "mr-2");
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// The checkbox writes straight into VM.HideZeroLinesOnSummary, so any later Summary
		/// preview or PDF from this menu uses the setting chosen here. The four report submenus
		/// each take twelve sequence numbers from RenderReportMenu, and the markup separators use
		/// the number right after each block.
		/// </summary>
		private void RenderPrintMenu(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudCheckBox<bool>>(102);
			builder.AddComponentParameter(103, "Label", "Hide Zero Lines (Summary)");
			builder.AddComponentParameter(104, "Checked", VM.HideZeroLinesOnSummary);
			builder.AddComponentParameter(105, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { VM.HideZeroLinesOnSummary = value; }));
			builder.CloseComponent();
			builder.AddMarkupContent(106, "\r\n                ");

			RenderReportMenu(builder, 107, "Proposal", BidReportKind.Proposal);
			builder.AddMarkupContent(119, "\r\n                ");
			RenderReportMenu(builder, 120, "Summary", BidReportKind.Summary);
			builder.AddMarkupContent(132, "\r\n                ");
			RenderReportMenu(builder, 133, "Takeoff", BidReportKind.Takeoff);
			builder.AddMarkupContent(145, "\r\n                ");
			RenderReportMenu(builder, 146, "Breakdown", BidReportKind.Breakdown);
		}

		/// <summary>
		/// Builds one report submenu with Preview and Save PDF entries, using sequence numbers seq
		/// through seq+11 from the given start. For example, Proposal starts at 107 and uses 107 to
		/// 118, so the next markup uses 119 and Summary starts at 120. The lambdas capture kind, so
		/// each submenu calls the report actions with its own report.
		/// </summary>
		private void RenderReportMenu(RenderTreeBuilder builder, int seq, string label, BidReportKind kind)
		{
			builder.OpenComponent<MudMenu>(seq);
			builder.AddComponentParameter(seq + 1, "Label", label);
			builder.AddAttribute(seq + 2, "ChildContent", (RenderFragment)(menu =>
			{
				menu.OpenComponent<MudMenuItem>(seq + 3);
				menu.AddComponentParameter(seq + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreviewReport(kind)));
				menu.AddAttribute(seq + 5, "ChildContent", (RenderFragment)(text => text.AddContent(seq + 6, "Preview")));
				menu.CloseComponent();
				menu.AddMarkupContent(seq + 7, "\r\n                    ");
				menu.OpenComponent<MudMenuItem>(seq + 8);
				menu.AddComponentParameter(seq + 9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveReportPdf(kind)));
				menu.AddAttribute(seq + 10, "ChildContent", (RenderFragment)(text => text.AddContent(seq + 11, "Save PDF")));
				menu.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Header row: bid number on the left, price after a spacer, and the bid name inside a
		/// MudHidden set to Breakpoint.Sm, so whether the name and its wider spacer show depends on
		/// screen width. Null-conditional reads let the header render an empty number and name
		/// while no bid is loaded.
		/// </summary>
		private void RenderHeader(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudItem>(213);
			builder.AddAttribute(214, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudText>(215);
				item.AddAttribute(216, "ChildContent", (RenderFragment)(text => text.AddContent(217, "Bid #:")));
				item.CloseComponent();
				item.AddMarkupContent(218, "\r\n                ");
				item.OpenComponent<MudText>(219);
				item.AddComponentParameter(220, "Typo", Typo.h5);
				item.AddAttribute(221, "ChildContent", (RenderFragment)(text => text.AddContent(222, VM.CurrentBid?.number)));
				item.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(223, "\r\n            ");

			builder.OpenComponent<SylanexSpacer>(224);
			builder.CloseComponent();
			builder.AddMarkupContent(225, "\r\n            ");

			builder.OpenComponent<MudItem>(226);
			builder.AddAttribute(227, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudText>(228);
				item.AddComponentParameter(229, "Align", Align.Right);
				item.AddAttribute(230, "ChildContent", (RenderFragment)(text => text.AddContent(231, "Price:")));
				item.CloseComponent();
				item.AddMarkupContent(232, "\r\n                ");
				item.OpenComponent<MudText>(233);
				item.AddComponentParameter(234, "Typo", Typo.h5);
				item.AddComponentParameter(235, "Align", Align.Right);
				item.AddAttribute(236, "ChildContent", (RenderFragment)RenderDisplayPrice);
				item.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(238, "\r\n            ");

			builder.OpenComponent<MudHidden>(239);
			builder.AddComponentParameter(240, "Breakpoint", Breakpoint.Sm);
			builder.AddAttribute(241, "ChildContent", (RenderFragment)(hidden =>
			{
				hidden.OpenComponent<SylanexSpacer>(242);
				hidden.AddComponentParameter(243, "Size", (int?)2);
				hidden.CloseComponent();
				hidden.AddMarkupContent(244, "\r\n                ");
				hidden.OpenComponent<MudItem>(245);
				hidden.AddAttribute(246, "ChildContent", (RenderFragment)(item =>
				{
					item.OpenComponent<MudText>(247);
					item.AddAttribute(248, "ChildContent", (RenderFragment)(text => text.AddContent(249, VM.CurrentBid?.name)));
					item.CloseComponent();
				}));
				hidden.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Formats DisplayPrice with the "C" currency format under the current culture; for
		/// example, 1234.5 shows as "$1,234.50" under en-US. With no bid, the content is null and
		/// the price area stays empty.
		/// </summary>
		private void RenderDisplayPrice(RenderTreeBuilder builder)
		{
			bid current = VM.CurrentBid;
			builder.AddContent(237, current?.DisplayPrice.ToString("C"));
		}

		/// <summary>
		/// Each panel renders its child component only while its tab is active. Inactive tabs
		/// therefore hold no component instance, and switching tabs disposes the old child and
		/// creates a new one. Panel order here sets the index each Tab constant must match.
		/// </summary>
		private void RenderTabs(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudTabPanel>(277);
			builder.AddComponentParameter(278, "Text", "Info");
			builder.AddAttribute(279, "ChildContent", (RenderFragment)(panel =>
			{
				if (VM.ActiveTabIndex == TabInfo)
				{
					panel.OpenComponent<Dorririo.UI.Components.BidComponents.BidInfo>(280);
					panel.CloseComponent();
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(281, "\r\n\r\n            ");

			builder.OpenComponent<MudTabPanel>(282);
			builder.AddComponentParameter(283, "Text", "Prices");
			builder.AddAttribute(284, "ChildContent", (RenderFragment)(panel =>
			{
				if (VM.ActiveTabIndex == TabPrices)
				{
					panel.OpenComponent<BidTakeoff>(285);
					panel.CloseComponent();
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(286, "\r\n\r\n            ");

			builder.OpenComponent<MudTabPanel>(287);
			builder.AddComponentParameter(288, "Text", "Emails");
			builder.AddAttribute(289, "ChildContent", (RenderFragment)(panel =>
			{
				if (VM.ActiveTabIndex == TabEmails)
				{
					panel.OpenComponent<BidEmails>(290);
					panel.CloseComponent();
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(291, "\r\n\r\n            ");

			builder.OpenComponent<MudTabPanel>(292);
			builder.AddComponentParameter(293, "Text", "Notes");
			builder.AddAttribute(294, "ChildContent", (RenderFragment)(panel =>
			{
				if (VM.ActiveTabIndex == TabNotes)
				{
					panel.OpenComponent<BidNotes>(295);
					panel.CloseComponent();
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(296, "\r\n\r\n            ");

			builder.OpenComponent<MudTabPanel>(297);
			builder.AddComponentParameter(298, "Text", "Tasks");
			builder.AddAttribute(299, "ChildContent", (RenderFragment)(panel =>
			{
				// The Tasks panel appears together with OnTabChanged's call to FindTasksAsync, so
				// BidTasks opens while the task search is running or already done.
				if (VM.ActiveTabIndex == TabTasks)
				{
					panel.OpenComponent<BidTasks>(300);
					panel.CloseComponent();
				}
			}));
			builder.CloseComponent();
		}
	}
}
