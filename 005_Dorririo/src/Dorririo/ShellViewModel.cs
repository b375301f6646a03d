/*
 * The constructor registers the message handlers and starts sign-in. Sign-in sets the user,
 * creates the notifications once, loads the user's settings and shows the tab host with the home
 * tab. Every menu method ends in OpenTab, which sends the screen as an IClose over the messenger.
 * Status messages fill StatusContent until a timer or the close event clears it. The Add New
 * commands show a dialog, then create, save and open the new document.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Graph;
using Cards.Micro;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using Dorririo;
using Dorririo.UI.Hosting;
using Dorririo.ViewModels.Abstractions;
using DorriRio.Bids;
using DorriRio.Blazor;
using DorriRio.Jobs;
using DorriRio.Material;
using DorriRio.Payroll;
using DorriRio.ReportView;
using DorriRio.Services;
using DorriRio.Shell;
using DorriRio.Shell.Login;
using DorriRio.Tasks;
using DorriRio.Welding;

namespace DorriRio;

/// <summary>
/// The main window's view model. ShellView's menu items and buttons bind by x:Name to the methods
/// of the same name (Cards.Micro.Actions). Screens open as tabs of the TabbedViewModel shown in
/// ActiveContent: a classic WPF screen, or the hybrid host with the Blazor page of its feature key
/// where BlazorHybridFeatures hosts that key or the program has only the page. It receives the
/// messages that open tabs, show status and report a downloaded update.
/// </summary>
public class ShellViewModel : ScreenViewModel, IShell, ICreateTasks
{
    /// <summary>
    /// The same messenger delivers the registered messages, carries the IClose that opens a tab,
    /// and takes the status messages the shell sends to itself.
    /// </summary>
    private readonly TMessenger _caller;
    /// <summary>
    /// This is the object given to ActiveContent on sign-in. The same instance is cleared and
    /// reopened on sign-out, then reused.
    /// </summary>
    private readonly TabbedViewModel _tabs;
    private readonly LocalSettingsService _settingsService;
    /// <summary>
    /// Null until the first successful sign-in; made once and kept through later sign-outs and
    /// sign-ins.
    /// </summary>
    private Dorririo.UI.ViewModels.NotificationsViewModel? _notifications;
    /// <summary>
    /// The first sign-in, started by the constructor; SetupLoginAsync catches its own exceptions,
    /// so awaiting it does not throw for a failed sign-in.
    /// </summary>
    private readonly Task _setupLogin;
    private object? _activeContent;
    private object? _statusContent;
    /// <summary>
    /// The timer of the newest status; only this timer may clear StatusContent.
    /// </summary>
    private DispatcherTimer? _statusTimer;
    /// <summary>
    /// Set only by OnUpdateReady and never reset here, so the update command stays enabled once an
    /// update has arrived.
    /// </summary>
    private bool _updateReady;

    public ShellViewModel(TMessenger caller, TabbedViewModel tabs, LocalSettingsService settingsService,
        IDesktopFontSettings fontSettings, ILocator loc)
        : base(loc)
    {
        _caller = caller;
        _tabs = tabs;
        _settingsService = settingsService;
        SetDisplayName("DorriRio");

        // TMessenger holds handlers weakly: they must be methods of this long-lived instance.
        _caller.Register<OpenTabMessage>(this, OnOpenTab);
        _caller.Register<StatusUpdateMessage>(this, OnStatusUpdate);
        _caller.Register<UpdateReadyMessage>(this, OnUpdateReady);
        _caller.Register<PreviewReportMessage>(this, OnPreviewReport);
        _caller.Register<PreviewDxReportMessage>(this, OnPreviewDxReport);
        // The handler ignores the event's data and reads the size again from LocalSettings.
        fontSettings.FontSizeChanged += SetupMainFont;
        // A change of the effective user refreshes IsLoggedIn and the Can properties bound to the
        // menu.
        Locator.Current.ActiveData().EffectiveUserChanged += OnUserChanged;

        // Runs synchronously up to its first await inside the constructor; the rest continues
        // after construction.
        _setupLogin = SetupLoginAsync();
    }

    /// <summary>The tab host once a user is signed in; nothing before.</summary>
    public object? ActiveContent
    {
        get => _activeContent;
        private set => Set(ref _activeContent, value);
    }

    /// <summary>The status row: the last status message until its time runs out or it is closed.</summary>
    public object? StatusContent
    {
        get => _statusContent;
        private set => Set(ref _statusContent, value);
    }

    /// <summary>
    /// The shell counts as changed when any open tab has unsaved changes.
    /// </summary>
    public override bool HasChanges => _tabs.HasChanges;

    /// <summary>
    /// A null user, or one whose IsReal() is not true, counts as signed out.
    /// </summary>
    public bool IsLoggedIn => Locator.Current.AuthenticatedUser()?.IsReal() == true;

    public bool CanLogin => !IsLoggedIn;

    public bool CanLogout => IsLoggedIn;

    public bool CanApplyPendingUpdate => _updateReady;

    public bool CanClearPermissionOverride => Locator.Current.ActiveData().HasPermissionOverride;

    /// <summary>The sign-in started when the shell was created.</summary>
    public Task WaitForSetupLoginAsync() => _setupLogin;

    public void SetupMainFont()
    {
        // Skipped when there is no application or main window. The stored size is passed through
        // DesktopFontScale.Clamp before it is applied.
        if (Application.Current?.MainWindow is { } main)
            main.FontSize = DesktopFontScale.Clamp(Locator.Current.Resolve<LocalSettings>().MainFontSize);
    }

    /// <summary>
    /// Opens what a functional test run asks for: a menu item by its x:Name, or else a feature key's
    /// Blazor page. The directive is then cleared so a restart launches normally.
    /// </summary>
    public void ApplyFunctionalTestNavigation()
    {
        // A target of " ShowInventory " is trimmed, matches the ShowInventory method and opens
        // Inventory. A target that matches no method, such as "wps", is opened as a Blazor page
        // with the key also used as its title.
        var target = FunctionalTestNavigation.RequestedTarget?.Trim();
        if (string.IsNullOrEmpty(target)) return;
        // DeclaredOnly limits the search to this class's own public methods, Type.EmptyTypes to
        // parameterless ones, and IgnoreCase lets "showinventory" match ShowInventory.
        var menu = typeof(ShellViewModel).GetMethod(target, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly, Type.EmptyTypes);
        if (menu != null)
            menu.Invoke(this, null);
        else
            OpenPage(target, target);
        // Clear is reached only when opening does not throw; an exception from an invoked method
        // comes back wrapped in TargetInvocationException and skips it.
        FunctionalTestNavigation.Clear();
    }

    /// <summary>
    /// The view is attached before BootStrap puts it in the main window; the drawer is filled once
    /// the window has it laid out, for a sign-in that finished in the constructor too.
    /// </summary>
    protected override void ViewChanged() =>
        Application.Current?.Dispatcher.InvokeAsync(AttachNotifications, DispatcherPriority.Loaded);

    /// <summary>The drawer shows the notifications, not the shell.</summary>
    private void AttachNotifications()
    {
        if (_notifications == null) return;
        // Every ShellView attached to this view model gets the drawer's data context.
        foreach (var view in GetViews<ShellView>())
            view.NotificationsDrawerView.DataContext = _notifications;
    }

    /// <summary>
    /// The window stays open unless every tab agrees to close.
    /// </summary>
    protected override Task<bool> CanCloseAsync() => _tabs.RequestCloseAsync();

    #region Sign-in

    private async Task SetupLoginAsync()
    {
        try
        {
            var user = await Locator.Current.Resolve<MicrosoftLoginService>().GetUser();
            // No user, or a user whose IsReal() is not true, leaves the shell signed out with
            // ActiveContent unchanged.
            if (user?.IsReal() != true) return;
            Locator.Current.SetCurrentUser(user);
            // Not awaited; sign-in goes on while the catalog refreshes, and
            // RefreshMaterialCatalogAsync reports its own errors.
            _ = RefreshMaterialCatalogAsync();
            // The notifications take the live sync, which connects only when it is made for a
            // signed-in user: they are made after the first sign-in.
            if (_notifications == null)
            {
                _notifications = Locator.Current.Resolve<Dorririo.UI.ViewModels.NotificationsViewModel>();
                // The notifications' home request opens the same home tab as QuickSearch.
                _notifications.HomeRequested += QuickSearch;
                AttachNotifications();
            }
            // The user's settings are loaded before the font is applied and before any tab opens.
            _settingsService.Load(user);
            SetupMainFont();
            // The tab host appears before the home tab is sent to it.
            ActiveContent = _tabs;
            QuickSearch();
            _ = _notifications.InitializeAsync();
            // The background update check is skipped in functional test mode and is not marked as
            // user-initiated.
            if (!FunctionalTestMode.IsEnabled)
                _ = ThisAppInfo.CheckForUpdates(Locator, userInitiated: false);
        }
        catch (Exception ex)
        {
            // Any failure in the steps above is reported here and leaves the rest of sign-in
            // undone.
            Locator.SendError(ex);
        }
    }

    /// <summary>
    /// Reads the company's catalog from mtypecache.json, refreshes it from the server and writes it
    /// back, so material type and size lookups have the catalog after sign-in.
    /// </summary>
    private async Task RefreshMaterialCatalogAsync()
    {
        try
        {
            // Both services come from the locator; the coordinator refreshes the cache it is
            // handed and stores it.
            await Locator.Current.Resolve<MaterialCatalogCoordinator>()
                .RefreshAndStoreAsync(Locator.Current.Resolve<IMTypeMSizeCache>());
        }
        catch (Exception ex)
        {
            Locator.SendError(ex);
        }
    }

    public async Task Login()
    {
        // Takes the same path as the sign-in at startup; notifications made by an earlier sign-in
        // are reused.
        await SetupLoginAsync();
    }

    public async Task Logout()
    {
        // If a tab refuses to close, for example because the user cancels over unsaved changes,
        // the user stays signed in and nothing is cleared.
        if (!await _tabs.RequestCloseAsync()) return;
        _tabs.ClearTabs();
        // A closed view model answers later close requests at once; the tab host lives on.
        _tabs.Reopen();
        await Locator.Current.Resolve<MicrosoftLoginService>().SignOut();
        Locator.Current.LogoutUser();
        // Clearing ActiveContent removes the tab host from the window until the next sign-in.
        ActiveContent = null;
    }

    private void OnUserChanged()
    {
        // Each guard is raised so bound menu items and buttons enable or disable themselves again.
        RaisePropertyChanged(nameof(IsLoggedIn));
        RaisePropertyChanged(nameof(CanLogin));
        RaisePropertyChanged(nameof(CanLogout));
        RaisePropertyChanged(nameof(CanClearPermissionOverride));
    }

    public void ClearPermissionOverride() => Locator.Current.ClearPermissionOverride();

    #endregion

    #region Messages

    private void OnOpenTab(OpenTabMessage message)
    {
        // A message without a screen is ignored.
        if (message.NewTab != null) OpenTab(message.NewTab);
    }

    /// <summary>TabbedViewModel listens for the IClose itself.</summary>
    private void OpenTab(IClose screen) => _caller.Send<IClose>(screen);

    private void OnStatusUpdate(StatusUpdateMessage message)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Without an application the status is shown directly. Off the UI thread it is marshalled
        // there, because ShowStatus creates a DispatcherTimer, which ticks on the dispatcher of
        // the thread that made it.
        if (dispatcher == null || dispatcher.CheckAccess())
            ShowStatus(message);
        else
            dispatcher.InvokeAsync(() => ShowStatus(message));
    }

    private void ShowStatus(StatusUpdateMessage message)
    {
        // Stopping the previous timer keeps it from clearing the status that is about to replace
        // it.
        _statusTimer?.Stop();
        var status = new ShellStatus(message.Description, message.Error);
        // The status's close event hides it at once, without waiting for the timer.
        status.CloseStatus += HideStatus;
        StatusContent = status;
        // Each message sets its own display time through Duration.
        _statusTimer = new DispatcherTimer { Interval = message.Duration };
        _statusTimer.Tick += ClearStatus;
        _statusTimer.Start();
    }

    /// <summary>
    /// Each timer fires once: the first tick stops it. If status A's timer is stopped by status B
    /// but a tick from A is still delivered, the reference check fails and B stays shown.
    /// </summary>
    private void ClearStatus(object? sender, EventArgs e)
    {
        if (sender is DispatcherTimer timer) timer.Stop();
        if (ReferenceEquals(sender, _statusTimer)) StatusContent = null;
    }

    private void HideStatus()
    {
        // Stopping the timer prevents a later tick from acting on content that is already gone.
        _statusTimer?.Stop();
        StatusContent = null;
    }

    private void OnUpdateReady(UpdateReadyMessage message)
    {
        _updateReady = true;
        // Raised so the apply-update command becomes enabled.
        RaisePropertyChanged(nameof(CanApplyPendingUpdate));
    }

    private void OnPreviewReport(PreviewReportMessage message) =>
        new SReportPreviewViewModel(_caller, message.Report, message.Title, Locator).Preview();

    private void OnPreviewDxReport(PreviewDxReportMessage message) =>
        _ = new DxReportPreviewViewModel(_caller, message.Report, Locator, message.Title, message.InitialPath).Preview();

    #endregion

    #region Opening screens

    /// <summary>
    /// The null is typed as Action&lt;T&gt;, so the screen is sent without any setup action.
    /// </summary>
    private void Open<T>() where T : class, IClose => OpenTabMessage.Send<T>(_caller, (Action<T>?)null);

    /// <summary>
    /// The classic screen, or the hybrid host around it where the feature is hosted; the hosted screen is
    /// returned (null when the classic screen opens on its own).
    /// </summary>
    private T? OpenFeature<T>(string featureKey, string title) where T : class, IClose
    {
        // When the key is not hosted, the classic screen opens by itself and the caller gets null.
        if (!BlazorHybridFeatures.HostsFeature(featureKey))
        {
            Open<T>();
            return null;
        }
        var host = Locator.Current.Resolve<HybridFeatureHostViewModel>();
        // The host is given the classic type, so it can build the classic screen for the feature.
        host.Configure(featureKey, title, typeof(T));
        OpenTab(host);
        // The result is null when the host's classic view model is not a T.
        return host.ClassicViewModel as T;
    }

    /// <summary>A feature the program has only as a Blazor page.</summary>
    private void OpenPage(string featureKey, string title)
    {
        // The host is resolved afresh for each page and set up without any classic screen.
        var host = Locator.Current.Resolve<HybridFeatureHostViewModel>();
        host.ConfigureBlazorOnly(featureKey, title);
        OpenTab(host);
    }

    private void Status(string description, bool error = false) =>
        _caller.Send(new StatusUpdateMessage { Description = description, Error = error });

    #endregion

    #region Tasks, Bids, Jobs, Scope

    /// <summary>
    /// The menu methods below use three paths: OpenPage for Blazor-only features, OpenFeature for
    /// features that can be hosted, and Open for classic screens that are never hosted.
    /// </summary>
    public void ShowTaskManager() => OpenPage(HybridFeatureKeys.TaskManager, "Task Manager");

    public void ShowMyTasks() => OpenPage(HybridFeatureKeys.MyTasks, "My Tasks");

    public void ShowFollowupTasks() => OpenPage(HybridFeatureKeys.FollowupTasks, "Follow-up Tasks");

    public void ShowBidManager() => OpenFeature<BidManagerViewModel>(HybridFeatureKeys.BidManager, "Bid Manager");

    public void ShowBidOverview() => OpenPage(HybridFeatureKeys.BidsRecap, "Bid Overview");

    public void ShowMyBids() => OpenFeature<MyBidManagerViewModel>(HybridFeatureKeys.MyBids, "My Bids");

    public void ShowScopeSnippets() => OpenFeature<ScopeSnippetViewModel>(HybridFeatureKeys.ScopeSnippets, "Scope Snippets");

    public void ShowBiddingRates() => OpenFeature<BiddingRatesViewModel>(HybridFeatureKeys.BiddingRates, "Bidding Rates");

    public void ManageJobs() => OpenFeature<DorriRio.Jobs.JobManagerViewModel>(HybridFeatureKeys.JobManager, "Job Manager");

    public void ShowSubmittals() => OpenPage(HybridFeatureKeys.Submittals, "Submittals");

    public void ShowShipper() => OpenPage(HybridFeatureKeys.Shippers, "Shippers");

    public void ShowCustomers() => OpenFeature<CustomerEditorViewModel>(HybridFeatureKeys.Customers, "Customers");

    public void JobLabor() => Open<JobLaborViewModel>();

    public void LaunchBillingManager() => OpenPage(HybridFeatureKeys.JobBillings, "Billing Manager");

    public void NestingSandbox() => OpenPage(HybridFeatureKeys.NestingSandbox, "Nesting Sandbox");

    public void FindShipperItems() => OpenFeature<DorriRio.Jobs.FindShipperItemsViewModel>(HybridFeatureKeys.FindShipperItems, "Find Shipper Items");

    public void QuickbooksSync() => Open<DorriRio.Jobs.QuickbooksSyncViewModel>();

    public void AuditJobs() => OpenFeature<DorriRio.Jobs.JobAuditViewModel>(HybridFeatureKeys.JobAudit, "Audit Jobs");

    public void ShowScopeManager() => OpenFeature<DorriRio.Tasks.ScopeManagerViewModel>(HybridFeatureKeys.ScopeManager, "Scope Manager");

    public void ShowMyScopes() => OpenFeature<DorriRio.Tasks.MyScopeManagerViewModel>(HybridFeatureKeys.MyScopes, "My Scopes");

    #endregion

    #region Material, Payroll, Profile, Welding

    /// <summary>
    /// Purchase orders open through PurchaseOrderHybridTab with a PoViewModel from the locator, not
    /// through OpenFeature.
    /// </summary>
    public void ShowPO() => PurchaseOrderHybridTab.Open(Locator.Current.Resolve<Cards.Material.PoViewModel>(), _caller, Locator);

    public void ShowWorkOrders() => OpenPage(HybridFeatureKeys.WorkOrders, "Work Orders");

    public void ShowInventory() => OpenFeature<DorriRio.Material.InventoryViewModel>(HybridFeatureKeys.Inventory, "Inventory");

    public void ShowVendors() => OpenFeature<VenderEditorViewModel>(HybridFeatureKeys.Vendors, "Vendors");

    public void ShowFindPoItems() => OpenPage(HybridFeatureKeys.FindPoItems, "Find PO Items");

    public void ShowTestReports() => OpenFeature<DorriRio.Material.TestReportViewModel>(HybridFeatureKeys.TestReports, "Test Reports");

    public void EditMaterialTypes() => OpenFeature<DorriRio.MaterialTypesViewModel>(HybridFeatureKeys.MaterialTypes, "Material Types");

    public void EditMaterialSizes() => OpenFeature<DorriRio.MaterialSizesViewModel>(HybridFeatureKeys.MaterialSizes, "Material Sizes");

    public void ShowTimecards() => OpenPage(HybridFeatureKeys.TimeCards, "Timecards");

    /// <summary>
    /// Gives the caller the hosted classic view model, or null when the classic screen opened on
    /// its own.
    /// </summary>
    public ClockOperationViewModel? EditPunches() => OpenFeature<ClockOperationViewModel>(HybridFeatureKeys.ClockPunches, "Edit Punches");

    public void TimeTickets() => OpenPage(HybridFeatureKeys.TimeTickets, "Time Tickets");

    public void ShowLabor() => OpenPage(HybridFeatureKeys.Labor, "Labor");

    public void ShowEmployees() => OpenPage(HybridFeatureKeys.Employees, "Employees");

    public void ShowTemplates() => OpenFeature<DorriRio.TemplatesViewModel>(HybridFeatureKeys.Templates, "Templates");

    public void PrintMulti() => OpenFeature<DorriRio.MultiReportPrinterViewModel>(HybridFeatureKeys.PayrollReports, "Print Multiple");

    public void ShowPunches() => Open<TimeClockPunchesViewModel>();

    public void MyTimeMenu() => OpenPage(HybridFeatureKeys.RemoteTime, "My Time");

    /// <summary>
    /// Opens the same feature key as MyTimeMenu, under a different title.
    /// </summary>
    public void RemoteTimeTicket() => OpenPage(HybridFeatureKeys.RemoteTime, "Remote Time Ticket");

    public void ManageWelding() => OpenPage(HybridFeatureKeys.Wps, "Manage Welding");

    public void ShowWeldingManager() => OpenFeature<DorriRio.Welding.WeldingManagerViewModel>(HybridFeatureKeys.WeldingQualifications, "Welding Manager");

    #endregion

    #region Tools

    public void ManageStandardJobRequirements() =>
        OpenFeature<DorriRio.Jobs.StandardJobRequirementsViewModel>(HybridFeatureKeys.StandardJobRequirements, "Standard Job Requirements");

    /// <summary>
    /// Unlike the check after sign-in, this passes no userInitiated argument.
    /// </summary>
    public Task CheckForUpdate() => ThisAppInfo.CheckForUpdates(Locator);

    public async Task GoBackOneVersion()
    {
        var release = await ThisAppInfo.FindPreviousReleaseAsync();
        // A missing release or a release without a version ends with a status message.
        if (release?.Version == null)
        {
            Status("No earlier version is available.");
            return;
        }
        // The rollback runs only when the user confirms the dialog.
        if (DialogService.Ask($"Go back to version {release.Version}? DorriRio restarts.", Locator, "Go Back One Version"))
            await ThisAppInfo.GoBackToReleaseAsync(release, Locator);
    }

    public void ConnectClaudeOrGrok()
    {
        // On failure the status names the url that TryOpen returned and is shown as an error.
        if (!McpConnectBrowser.TryOpen(BaseHttpService2.BaseURL, out var url))
            Status($"Could not open {url}.", true);
    }

    /// <summary>Copies the signed-in user's API token, which an MCP client sends to the API.</summary>
    public async Task CopyMyMcpToken()
    {
        var result = await Locator.Current.Resolve<ISignInService>().SignIn();
        // A null result or an empty token leaves the clipboard unchanged and shows an error
        // status.
        if (string.IsNullOrEmpty(result?.AccessToken))
        {
            Status("Could not get your token.", true);
            return;
        }
        // Writes through WPF's Clipboard directly rather than through a clipboard service.
        Clipboard.SetText(result.AccessToken);
        Status("Your MCP token is on the clipboard.");
    }

    public void EditLocalSettings() => OpenFeature<DorriRio.Shell.LocalSettingsViewModel>(HybridFeatureKeys.Settings, "Settings");

    public void ShowPermissionTest() => OpenFeature<DorriRio.Shell.PermissionTestViewModel>(HybridFeatureKeys.PermissionTest, "Permission Test");

    public void ShowReports() => OpenFeature<DorriRio.ReportView.ReportSelectionViewModel>(HybridFeatureKeys.Reports, "Reports");

    #endregion

    #region Admin

    public void ManageUsers() => OpenFeature<DorriRio.Shell.UserManagerViewModel>(HybridFeatureKeys.Users, "Users");

    public void ManageCompany() => OpenFeature<DorriRio.CompanyViewModel>(HybridFeatureKeys.Company, "Company");

    public void ManageJobTypes() => OpenFeature<DorriRio.Jobs.JobTypeViewModel>(HybridFeatureKeys.JobTypes, "Job Types");

    public void ManageJobFolders() => OpenFeature<DorriRio.Jobs.JobFolderTemplateViewModel>(HybridFeatureKeys.JobFolders, "Job Folders");

    public async Task UpdateNextWONumber()
    {
        await Locator.Current.Resolve<WorkOrderService>().SetNextWONumber();
        // Reached only when setting the number completes; an exception skips this status.
        Status("Next work order number updated.");
    }

    public void TestMTypeMSize() => Open<TestMTypeMSizeViewModel>();

    public void AdminConsole() => OpenFeature<DorriRio.Shell.DatabaseMaintenanceViewModel>(HybridFeatureKeys.Database, "Admin Console");

    public async Task SendVersion()
    {
        var version = ThisAppInfo.GetPackageVersion().ToString();
        var sent = await Locator.Current.Resolve<ComputerVersionService>().SetCurrentVersion(version);
        // A failed send is shown as an error status.
        Status(sent ? $"Version {version} sent." : "Could not send the version.", !sent);
    }

    public void ViewVersions() => OpenFeature<DorriRio.ComputerVersionViewModel>(HybridFeatureKeys.ComputerVersions, "Computer Versions");

    /// <summary>
    /// The consent URL is built by AdminConsentUrls and opened through the shell launcher.
    /// </summary>
    public void GrantAdminConsent() =>
        Locator.Current.Resolve<IShellLauncher>().OpenUrl(AdminConsentUrls.BuildDesktopMenuUrl());

    #endregion

    #region Quick search, notifications, updates, Add New

    public void QuickSearch() => OpenTab(Locator.Current.Resolve<HomeViewModel>());

    /// <summary>
    /// Does nothing before the first sign-in has created the notifications.
    /// </summary>
    public Task ToggleNotifications() => _notifications?.ToggleAsync() ?? Task.CompletedTask;

    public void ApplyPendingUpdate() => ThisAppInfo.ApplyPendingUpdate();

    /// <summary>
    /// Each Add New command passes its kind to NewItem, which picks the dialog title and the create
    /// path.
    /// </summary>
    public Task NewTask() => NewItem(NewItemKind.Task);

    public Task NewBid() => NewItem(NewItemKind.Bid);

    public Task NewJob() => NewItem(NewItemKind.Job);

    public Task NewPO() => NewItem(NewItemKind.PurchaseOrder);

    public Task NewWO() => NewItem(NewItemKind.WorkOrder);

    public Task NewShipper() => NewItem(NewItemKind.Shipper);

    /// <summary>
    /// Shows the Add New dialog; on Create, takes a new document from the server (a new task here),
    /// fills it from the draft, saves it and opens it.
    /// </summary>
    private async Task NewItem(NewItemKind kind)
    {
        var window = new Window
        {
            Title = NewItemDraft.TitleFor(kind),
            SizeToContent = SizeToContent.WidthAndHeight,
            Owner = Application.Current.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        // The dialog view model gets the window, so its view can close it with a result.
        var dialog = new NewItemDialogViewModel(kind, Locator, window);
        window.Content = dialog.LocateAndBindView(Locator);
        // Not awaited, so the dialog opens while the parties are still loading.
        _ = dialog.LoadPartiesAsync();
        // Closing or canceling the dialog creates nothing.
        if (window.ShowDialog() != true) return;

        try
        {
            // Reached only after Create; a failure shows an error status naming the draft's label
            // and is also reported.
            await CreateAsync(dialog.Draft);
        }
        catch (Exception ex)
        {
            Status($"The {dialog.Draft.Label} could not be created.", true);
            Locator.SendError(ex);
        }
    }

    private async Task CreateAsync(NewItemDraft draft)
    {
        var functions = Locator.Current.Resolve<IFunctionService>();
        var navigation = Locator.Current.Resolve<INavigationService>();
        // Only the Task case checks the save result and stops with a status when it fails. The
        // other kinds save and then navigate to the route built from the new document's number.
        switch (draft.Kind)
        {
            case NewItemKind.Task:
                // A task is made locally through ICreateTasks, while the other kinds come from the
                // function service.
                var task = this.CreateTask(Locator);
                draft.Apply(task);
                if (!(await functions.SaveDocument(task)).saved)
                {
                    Status($"The {draft.Label} could not be saved.", true);
                    return;
                }
                // A saved task opens through the desktop task opener, not through navigation.
                await new DesktopNotificationTaskOpener(Locator).OpenAsync(task);
                break;
            case NewItemKind.Bid:
                var bid = await functions.GetNewBid();
                // Date and Received share one timestamp and the default rates are set before the
                // draft is applied, so the draft's values are written last.
                bid.date = bid.Received = DateTime.Now;
                await bid.SetDefaultRates(Locator);
                draft.Apply(bid);
                await functions.SaveDocument(bid);
                navigation.NavigateTo($"/bid/{bid.number}");
                break;
            case NewItemKind.Job:
                var job = await functions.GetNewJob();
                draft.Apply(job);
                await functions.SaveDocument(job);
                navigation.NavigateTo($"/job/{job.number}");
                break;
            case NewItemKind.PurchaseOrder:
                var po = await functions.GetNewPurchaseOrder();
                draft.Apply(po);
                await functions.SaveDocument(po);
                navigation.NavigateTo($"/po/{po.number}");
                break;
            case NewItemKind.WorkOrder:
                var wo = await functions.GetNewWorkOrder();
                draft.Apply(wo);
                await functions.SaveDocument(wo);
                navigation.NavigateTo($"/wo/{wo.number}");
                break;
            case NewItemKind.Shipper:
                var shipper = await functions.GetNewShipper();
                draft.Apply(shipper);
                await functions.SaveDocument(shipper);
                navigation.NavigateTo($"/shipper/{shipper.number}");
                break;
        }
    }

    #endregion
}
