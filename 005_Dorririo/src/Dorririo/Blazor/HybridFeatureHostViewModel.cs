/*
 * Hosts one shell tab that shows a feature either through shared view models handed over by the
 * Blazor UI or through a classic WPF view model, chosen by a feature key and a saved per-feature
 * setting. A Configure or ConfigureBlazorOnly call sets the key, title and optional classic
 * instance, drops any previously attached shared view models and re-raises every derived property.
 * The Blazor side then calls Attach, and each attached view model's OnChange is forwarded as a
 * HasChanges notification. Closing runs CanCloseAsync, which commits editors and open edits, and
 * RequestSaveAsync, which prompts for saves, and both end by resetting the classic editors' close
 * attempt. Cache release and disposal are delegated to the hosted pieces, and the classic instance
 * is disposed only when the host owns it.
 */
using System.ComponentModel;
using Cards.Micro;
using Cards.Services;
using DorriRio.Services;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using DorriRio;
using DorriRio.Shell;
using Calteto.Repository;
using UserManagerViewModel = Dorririo.UI.ViewModels.UserManagerViewModel;

namespace DorriRio.Blazor;

/// <summary>
/// Desktop shell tab wrapper for Blazor-hybrid features. A tab either hosts shared ViewModels
/// attached by the Blazor UI or a classic WPF view model.
/// </summary>
[View(typeof(HybridFeatureHostView))]
public sealed class HybridFeatureHostViewModel
    : CloseViewModel,
        INestingSandboxSession,
        ITimeCardsSession,
        ITimeTicketsSession,
        IJobBillingsSession,
        IUsersSession,
        IProspectEditorSession,
        IStandardJobRequirementsSession,
        IReleasesCacheOnClose,
        IHostsTabCacheLease
{
    /// <summary>
    /// Used only by the UseBlazorUi setter, which saves the settings object right after changing a
    /// feature's choice.
    /// </summary>
    private readonly LocalSettingsService _settingsService;
    /// <summary>
    /// Holds the per-feature Blazor/WPF flag that UseBlazorUi reads through GetUseBlazor and writes
    /// through SetUseBlazor.
    /// </summary>
    private readonly LocalSettings _settings;
    /// <summary>
    /// Compared case-insensitively by the session properties and IsBlazorOnly; it stays "jobs"
    /// until a configure call replaces it.
    /// </summary>
    private string _featureKey = "jobs";
    /// <summary>
    /// Fallback for DisplayName when there is no classic instance or its own name is blank.
    /// </summary>
    private string _title = "Feature";
    /// <summary>
    /// Null marks a Blazor-only tab, and that alone makes IsBlazorOnly true whatever the key is.
    /// </summary>
    private Type? _classicViewModelType;
    /// <summary>
    /// Its HasChanges and DisplayName are folded into this tab's values through
    /// OnClassicPropertyChanged.
    /// </summary>
    private IClose? _classicViewModel;
    /// <summary>
    /// Shared view models set by the Attach overloads and all cleared by DetachSandbox; any
    /// non-null one adds to HasChanges and to the save and close prompts.
    /// </summary>
    private NestingSandboxViewModel? _sandbox;
    private TimeCardViewModel? _timeCards;
    private TimeTicketsViewModel? _fieldTickets;
    private JobBillingsManagerViewModel? _billings;
    private UserManagerViewModel? _users;
    private ProspectEditorViewModelBase? _prospects;
    private StandardJobRequirementsViewModel? _standardReqs;
    /// <summary>
    /// Stays null until BlazorServices is first read, so the cache-lease members report nothing for
    /// it before then.
    /// </summary>
    private HybridTabServices? _blazorServices;
    /// <summary>
    /// Ownership flag: when true, the host disposes the classic instance on replacement, on
    /// ConfigureBlazorOnly and on Dispose.
    /// </summary>
    private bool _disposeClassic;

    /// <summary>
    /// Both settings objects are resolved up front, so a missing registration fails when the tab is
    /// built rather than at the first UI toggle.
    /// </summary>
    public HybridFeatureHostViewModel(ILocator loc)
        : base(loc)
    {
        _settingsService = loc.Current.Resolve<LocalSettingsService>()
            ?? throw new InvalidOperationException("LocalSettingsService is not registered.");
        _settings = loc.Current.Resolve<LocalSettings>()
            ?? throw new InvalidOperationException("LocalSettings is not registered.");
    }

    public string FeatureKey => _featureKey;
    /// <summary>
    /// Created on first read from the current locator and the DesktopCacheRelease callback, then
    /// reused for the life of the tab.
    /// </summary>
    public IServiceProvider BlazorServices =>
        _blazorServices ??= new HybridTabServices(
            Locator.Current,
            DesktopCacheRelease.KeyInUseByOpenTab);
    public Type? ClassicViewModelType => _classicViewModelType;
    public IClose? ClassicViewModel => _classicViewModel;
    /// <summary>
    /// The classic instance's name wins unless it is null or whitespace; a classic name of "" shows
    /// _title instead.
    /// </summary>
    public override string DisplayName =>
        string.IsNullOrWhiteSpace(_classicViewModel?.DisplayName) ? _title : _classicViewModel.DisplayName;
    /// <summary>
    /// Absent pieces count as unchanged, so a tab with nothing hosted reports false.
    /// </summary>
    public override bool HasChanges =>
        _classicViewModel?.HasChanges == true
        || _sandbox?.HasChanges == true
        || _timeCards?.HasChanges == true
        || _fieldTickets?.HasChanges == true
        || _billings?.HasChanges == true
        || _users?.HasChanges == true
        || _prospects?.HasChanges == true
        || _standardReqs?.HasChanges == true;
    /// <summary>Non-null when this tab hosts the in-process Nesting Optimizer sandbox.</summary>
    public INestingSandboxSession? SandboxSession =>
        string.Equals(_featureKey, "jobs/nesting-sandbox", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared time card ViewModel.</summary>
    public ITimeCardsSession? TimeCardsSession =>
        string.Equals(_featureKey, "payroll/timecards", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared field ticket ViewModel.</summary>
    public ITimeTicketsSession? TimeTicketsSession =>
        string.Equals(_featureKey, "payroll/tickets", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "profile/my-time", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared Job Billings ViewModel.</summary>
    public IJobBillingsSession? JobBillingsSession =>
        string.Equals(_featureKey, "jobs/billings", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared administrator user manager.</summary>
    public IUsersSession? UsersSession =>
        string.Equals(_featureKey, "admin/users", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared Standard Job Requirements editor.</summary>
    public IStandardJobRequirementsSession? StandardJobRequirementsSession =>
        string.Equals(_featureKey, "tools/standard-job-requirements", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;

    /// <summary>Non-null when this tab hosts the shared customer/vendor prospect editor.</summary>
    public IProspectEditorSession? ProspectEditorSession =>
        string.Equals(_featureKey, "customers", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "vendors", StringComparison.OrdinalIgnoreCase)
            ? this
            : null;
    /// <summary>This feature has a Blazor implementation and may expose the other UI choice.</summary>
    public bool IsBlazorHybridEnabled => true;
    /// <summary>This feature has only a Blazor UI and no WPF peer.</summary>
    public bool IsBlazorOnly => _classicViewModelType is null ||
        string.Equals(_featureKey, "jobs/submittals", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "payroll/clock-punches", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "pos", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "payroll/timecards", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "payroll/tickets", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "profile/my-time", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "bids/recap", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "jobs/nesting-sandbox", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "jobs/billings", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "tasks", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "tasks/my", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_featureKey, "tasks/followup", StringComparison.OrdinalIgnoreCase);
    /// <summary>This feature still has its classic WPF view model/view.</summary>
    public bool HasClassicUi => IsBlazorHybridEnabled && !IsBlazorOnly;
    /// <summary>The value last selected by the user for this feature.</summary>
    public bool UseBlazorUi
    {
        // Blazor-only features always report true; otherwise the saved flag decides, unless
        // functional test mode is on, which forces WPF. For example "payroll/timecards" gives true
        // whatever is saved, while "customers" with a saved true gives false in test mode.
        get => IsBlazorOnly || (IsBlazorHybridEnabled
            && !FunctionalTestMode.IsEnabled
            && _settings.GetUseBlazor(_featureKey));
        set
        {
            // Writes are ignored for Blazor-only features and when the value is unchanged, so
            // setting UseWpfUi to true on "pos" neither saves nor notifies.
            if (!IsBlazorHybridEnabled || IsBlazorOnly || _settings.GetUseBlazor(_featureKey) == value) return;
            _settings.SetUseBlazor(_featureKey, value);
            _settingsService.Save();
            // UseWpfUi and DisplayName are raised too, because UseWpfUi is computed from this
            // value and the binding cannot see that.
            RaisePropertyChanged(nameof(UseBlazorUi));
            RaisePropertyChanged(nameof(UseWpfUi));
            RaisePropertyChanged(nameof(DisplayName));
        }
    }
    /// <summary>WPF is the inverse of <see cref="UseBlazorUi"/>.</summary>
    public bool UseWpfUi { get => !UseBlazorUi; set => UseBlazorUi = !value; }

    /// <summary>
    /// Builds a Blazor-only tab. There is intentionally no classic ViewModel or WPF peer
    /// to resolve.
    /// </summary>
    public void ConfigureBlazorOnly(string featureKey, string title)
    {
        // Both checks run before any state changes, so a bad argument leaves the current tab as it
        // was.
        ArgumentException.ThrowIfNullOrWhiteSpace(featureKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(title);
        // The old classic instance is unhooked and disposed only when the host owned it.
        if (_disposeClassic && _classicViewModel is IDisposable oldClassic)
        {
            if (_classicViewModel is INotifyPropertyChanged oldNotifier)
                oldNotifier.PropertyChanged -= OnClassicPropertyChanged;
            oldClassic.Dispose();
        }
        // Drops shared view models from the previous feature so their changes and prompts do not
        // carry over to the new one.
        DetachSandbox();
        _disposeClassic = false;
        _featureKey = featureKey;
        _title = title;
        // A null type makes IsBlazorOnly true for any key.
        _classicViewModelType = null;
        _classicViewModel = null;
        // Every derived property may change with the key, so the whole set is re-raised.
        RaisePropertyChanged(nameof(FeatureKey));
        RaisePropertyChanged(nameof(ClassicViewModelType));
        RaisePropertyChanged(nameof(ClassicViewModel));
        RaisePropertyChanged(nameof(IsBlazorHybridEnabled));
        RaisePropertyChanged(nameof(IsBlazorOnly));
        RaisePropertyChanged(nameof(HasClassicUi));
        RaisePropertyChanged(nameof(UseBlazorUi));
        RaisePropertyChanged(nameof(UseWpfUi));
        RaisePropertyChanged(nameof(DisplayName));
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Resolution is deferred into the factory. It throws when the locator returns nothing or a
    /// non-IClose object, and the factory overload makes the host the owner.
    /// </summary>
    public void Configure(string featureKey, string title, Type classicViewModelType)
        => Configure(featureKey, title, classicViewModelType,
            () => Locator.Current.GetService(classicViewModelType) as IClose
                ?? throw new InvalidOperationException(
                    $"Could not resolve classic view model {classicViewModelType.Name}."));

    /// <summary>Configures from a classic instance created by the exact WPF factory.</summary>
    public void Configure(string featureKey, IClose classicViewModel, bool disposeClassic = false)
    {
        ArgumentNullException.ThrowIfNull(classicViewModel);
        // The factory hands back the caller's own instance, and disposeClassic defaults to false,
        // so the caller keeps ownership. The title comes from the instance's DisplayName, so a
        // blank name fails the title check.
        Configure(featureKey, classicViewModel.DisplayName,
            classicViewModel.GetType(), () => classicViewModel, disposeClassic);
    }

    /// <summary>Configures with a factory; the host disposes the created classic view model.</summary>
    public void Configure(string featureKey, string title, Type classicViewModelType, Func<IClose> classicFactory)
        => Configure(featureKey, title, classicViewModelType, classicFactory, disposeClassic: true);

    /// <summary>
    /// Configures a tab around a classic view model; <paramref name="disposeClassic"/> controls
    /// whether the host disposes it.
    /// </summary>
    public void Configure(
        string featureKey,
        string title,
        Type classicViewModelType,
        Func<IClose> classicFactory,
        bool disposeClassic)
    {
        // All validation happens before DetachSandbox, so invalid arguments leave the attached
        // view models in place.
        ArgumentException.ThrowIfNullOrWhiteSpace(featureKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(title);
        ArgumentNullException.ThrowIfNull(classicViewModelType);
        ArgumentNullException.ThrowIfNull(classicFactory);
        DetachSandbox();
        // The old instance and its ownership flag are captured first, because the next lines
        // overwrite both with the new instance's values.
        var oldClassicViewModel = _classicViewModel;
        bool disposeOldClassic = _disposeClassic;
        _featureKey = featureKey;
        _title = title;
        _classicViewModelType = classicViewModelType;
        // A null result throws here, after key, title and type are already replaced and before the
        // old instance is released.
        _classicViewModel = classicFactory() ?? throw new InvalidOperationException(
            $"Classic view model factory returned null for {classicViewModelType.Name}.");
        _disposeClassic = disposeClassic;
        // A replaced instance is unhooked, and disposed only if the host owned it.
        if (oldClassicViewModel is not null && !ReferenceEquals(oldClassicViewModel, _classicViewModel))
        {
            if (oldClassicViewModel is INotifyPropertyChanged oldNotifier)
                oldNotifier.PropertyChanged -= OnClassicPropertyChanged;
            if (disposeOldClassic && oldClassicViewModel is IDisposable oldClassic)
                oldClassic.Dispose();
        }
        (_classicViewModel as SelectionViewModelBase)?.ReloadIfCacheReleased();
        // Removing before adding keeps a single subscription when Configure is called again with
        // the same instance.
        if (_classicViewModel is INotifyPropertyChanged notifyPropertyChanged)
        {
            notifyPropertyChanged.PropertyChanged -= OnClassicPropertyChanged;
            notifyPropertyChanged.PropertyChanged += OnClassicPropertyChanged;
        }
        // Every derived property may change with the new key and instance, so all are re-raised.
        RaisePropertyChanged(nameof(FeatureKey));
        RaisePropertyChanged(nameof(ClassicViewModelType));
        RaisePropertyChanged(nameof(ClassicViewModel));
        RaisePropertyChanged(nameof(IsBlazorHybridEnabled));
        RaisePropertyChanged(nameof(IsBlazorOnly));
        RaisePropertyChanged(nameof(HasClassicUi));
        RaisePropertyChanged(nameof(UseBlazorUi));
        RaisePropertyChanged(nameof(UseWpfUi));
        RaisePropertyChanged(nameof(DisplayName));
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Re-attaching the same instance does nothing. Replacing it unhooks the old one, so only the
    /// current view model drives HasChanges.
    /// </summary>
    public void Attach(NestingSandboxViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_sandbox, viewModel)) return;
        if (_sandbox is not null) _sandbox.OnChange -= OnSandboxChanged;
        _sandbox = viewModel;
        _sandbox.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern as the sandbox overload, for the time card view model.
    /// </summary>
    public void Attach(TimeCardViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_timeCards, viewModel)) return;
        if (_timeCards is not null) _timeCards.OnChange -= OnSandboxChanged;
        _timeCards = viewModel;
        _timeCards.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern. This slot serves both the "payroll/tickets" and the "profile/my-time" keys.
    /// </summary>
    public void Attach(TimeTicketsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_fieldTickets, viewModel)) return;
        if (_fieldTickets is not null) _fieldTickets.OnChange -= OnSandboxChanged;
        _fieldTickets = viewModel;
        _fieldTickets.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern, for the Job Billings view model.
    /// </summary>
    public void Attach(JobBillingsManagerViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_billings, viewModel)) return;
        if (_billings is not null) _billings.OnChange -= OnSandboxChanged;
        _billings = viewModel;
        _billings.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern, for the user manager.
    /// </summary>
    public void Attach(UserManagerViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_users, viewModel)) return;
        if (_users is not null) _users.OnChange -= OnSandboxChanged;
        _users = viewModel;
        _users.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern, for the Standard Job Requirements editor.
    /// </summary>
    public void Attach(StandardJobRequirementsViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_standardReqs, viewModel)) return;
        if (_standardReqs is not null) _standardReqs.OnChange -= OnSandboxChanged;
        _standardReqs = viewModel;
        _standardReqs.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Same pattern, for the customer/vendor prospect editor.
    /// </summary>
    public void Attach(ProspectEditorViewModelBase viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        if (ReferenceEquals(_prospects, viewModel)) return;
        if (_prospects is not null) _prospects.OnChange -= OnSandboxChanged;
        _prospects = viewModel;
        _prospects.OnChange += OnSandboxChanged;
        RaisePropertyChanged(nameof(HasChanges));
    }

    /// <inheritdoc />
    public override async Task<bool> RequestSaveAsync()
    {
        // The sandbox, time card, ticket and billings view models each decide the close on their
        // own: the first one attached returns its answer, and every later check, the classic one
        // included, is skipped.
        if (_sandbox is not null)
            return await _sandbox.ConfirmCloseAsync(AskToSaveAsync);
        if (_timeCards is not null)
            return await _timeCards.ConfirmCloseAsync(AskToSaveAsync);
        if (_fieldTickets is not null)
            return await _fieldTickets.ConfirmCloseAsync(AskToSaveAsync);
        if (_billings is not null)
            return await _billings.ConfirmCloseAsync(AskToSaveAsync);
        // The user manager and prospect editor prompt only when they have changes; when their
        // prompt succeeds, the checks continue to the next view model.
        if (_users?.HasChanges == true)
        {
            if (!await _users.ConfirmCloseAsync(AskToSaveAsync))
                return false;
        }
        if (_prospects?.HasChanges == true)
        {
            if (!await _prospects.ConfirmCloseAsync(AskToSaveAsync))
                return false;
        }
        // An open edit is committed before asking, so the prompt sees the committed value. Only
        // Failed blocks here. CanCloseAsync is stricter and blocks on any outcome other than
        // Committed.
        if (_standardReqs is not null
            && await _standardReqs.CommitOpenEditAsync() == FocusedCommitOutcome.Failed)
            return false;
        // The prompt is reached only after the open-edit commit above has not failed.
        if (_standardReqs?.HasChanges == true)
        {
            if (!await _standardReqs.ConfirmCloseAsync(AskToSaveAsync))
                return false;
        }
        // With no classic instance, or one without changes, the tab can close without any further
        // prompt.
        if (_classicViewModel is not { HasChanges: true })
            return true;
        // The finally block resets the classic editors' close attempt whether the save succeeds,
        // is cancelled or throws.
        try
        {
            // Focused editors are accepted first so the classic save sees committed values; a
            // cancel stops the save.
            if (!await FocusedEditorsAcceptedAsync())
                return false;
            return await _classicViewModel.RequestSaveAsync();
        }
        finally
        {
            EndCloseAttempt();
        }
    }

    /// <summary>
    /// Turns the callback-style confirm dialog into a task that completes only when the callback
    /// fires. The nullable result passes through unchanged, and TrySetResult ignores any second
    /// callback.
    /// </summary>
    private Task<bool?> AskToSaveAsync()
    {
        var done = new TaskCompletionSource<bool?>();
        // The prompt view binds to this tab, so it sees this tab's DisplayName and HasChanges.
        DialogViewModel.ShowViewConfirm(new AskToSaveView { DataContext = this }, Locator,
            result => done.TrySetResult(result));
        return done.Task;
    }

    /// <summary>
    /// The checks run in a fixed order: focused classic editors, then the time card, billings and
    /// standard-requirements commits, then the sandbox prompt, then the base check. The first one
    /// that fails returns false.
    /// </summary>
    protected override async Task<bool> CanCloseAsync()
    {
        try
        {
            // The shell may not request save before closing. Accept current pen
            // editors here to avoid false navigation-platform checkpoint prompts;
            // RequestSaveAsync accepts again before persisting if it is reached.
            if (!await FocusedEditorsAcceptedAsync())
                return false;
            // The shell does not request-save before closing. Commit in-progress
            // edits here as well, so navigation code cannot prompt a second time
            // about platform-committed edits that are merely waiting to be saved.
            if (_timeCards is not null
                && await _timeCards.CommitOpenEditAsync() != FocusedCommitOutcome.Committed)
                return false;
            // As for time cards, any outcome other than Committed blocks the close.
            if (_billings is not null
                && await _billings.CommitOpenEditAsync() != FocusedCommitOutcome.Committed)
                return false;
            // This check is stricter than in RequestSaveAsync, where only Failed blocks.
            if (_standardReqs is not null
                && await _standardReqs.CommitOpenEditAsync() != FocusedCommitOutcome.Committed)
                return false;
            // The sandbox gets a prompt, and only Canceled blocks, so choosing to discard lets the
            // close go on.
            if (_sandbox is not null
                && await FocusedCommitClose.ResolveAsync(_sandbox.CommitOpenEditAsync, FocusedCommitPrompt.AskAsync)
                    == FocusedCommitCloseResult.Canceled)
                return false;
            // The base check runs only after every hosted piece has agreed to close.
            return await base.CanCloseAsync();
        }
        finally
        {
            // Resets the close attempt on every exit path, including a refusal.
            EndCloseAttempt();
        }
    }

    /// <summary>
    /// Releases this tab's close guard and reopens the hosted classic view model.
    /// </summary>
    protected override void OnReopen()
    {
        // The close guard is released before reopening. Only classic instances that are
        // CloseViewModel are reopened.
        EndCloseAttempt();
        (_classicViewModel as CloseViewModel)?.Reopen();
    }

    /// <summary>
    /// Canceled returns false. DiscardAndClose tells the classic editors to skip their commits for
    /// this close. Any other result returns true.
    /// </summary>
    private async Task<bool> FocusedEditorsAcceptedAsync()
    {
        FocusedCommitCloseResult result = await FocusedCommitClose.ResolveAsync(
            CommitFocusedEditorsAsync,
            FocusedCommitPrompt.AskAsync);
        if (result == FocusedCommitCloseResult.Canceled)
            return false;
        if (result == FocusedCommitCloseResult.DiscardAndClose
            && _classicViewModel is IFocusedEditorHost classicEditors)
            classicEditors.FocusedEditors.SkipCommitsForClose();
        return true;
    }

    /// <summary>
    /// A classic view model without a focused-editor host counts as Committed, so no prompt is
    /// shown.
    /// </summary>
    private async Task<FocusedCommitOutcome> CommitFocusedEditorsAsync()
        => _classicViewModel is IFocusedEditorHost editors
            ? await editors.FocusedEditors.CommitAsync()
            : FocusedCommitOutcome.Committed;

    /// <summary>
    /// The base close runs first. The time card and ticket cache holds are released only after a
    /// successful close, and their counts are not used.
    /// </summary>
    protected override void CloseNow(bool success = true)
    {
        base.CloseNow(success);
        if (!success) return;
        _timeCards?.ReleaseCacheHolds();
        _fieldTickets?.ReleaseCacheHolds();
    }

    // Cache release on close is delegated to the hosted classic view model.
    bool IReleasesCacheOnClose.ReleasesCacheOnClose =>
        _classicViewModel is IReleasesCacheOnClose { ReleasesCacheOnClose: true };
    /// <summary>
    /// Null when there is no classic instance or it does not release caches.
    /// </summary>
    IRepository? IReleasesCacheOnClose.CacheRepository =>
        (_classicViewModel as IReleasesCacheOnClose)?.CacheRepository;
    bool IReleasesCacheOnClose.DropsRepositoryOnClose =>
        (_classicViewModel as IReleasesCacheOnClose)?.DropsRepositoryOnClose is true;
    /// <summary>
    /// Reports 0 when there is no classic instance to release extra caches.
    /// </summary>
    int IReleasesCacheOnClose.ReleaseExtraCaches() =>
        (_classicViewModel as IReleasesCacheOnClose)?.ReleaseExtraCaches() ?? 0;
    void IReleasesCacheOnClose.OnCacheReleased() =>
        (_classicViewModel as IReleasesCacheOnClose)?.OnCacheReleased();
    /// <summary>
    /// Adds the three counts; for example 2 time card holds, no ticket view model and 3 Blazor
    /// entries give 5. It reads the field rather than BlazorServices, so it never creates the
    /// services just to release them.
    /// </summary>
    int IHostsTabCacheLease.ReleaseTabCache(Func<string, bool> keyInUse) =>
        (_timeCards?.ReleaseCacheHolds() ?? 0)
        + (_fieldTickets?.ReleaseCacheHolds() ?? 0)
        + (_blazorServices?.ReleaseCache(keyInUse) ?? 0);
    /// <summary>
    /// False while the Blazor services have never been created.
    /// </summary>
    bool IHostsTabCacheLease.UsesRepositoryKey(string key) =>
        _blazorServices?.UsesRepositoryKey(key) is true;

    /// <summary>
    /// Only a classic instance with focused editors has a close attempt to reset; for anything else
    /// this does nothing.
    /// </summary>
    private void EndCloseAttempt()
    {
        if (_classicViewModel is IFocusedEditorHost focusedEditorHost)
            focusedEditorHost.FocusedEditors.EndCloseAttempt();
    }

    /// <summary>
    /// Shared view models and the classic handler are unhooked first, the classic instance is
    /// disposed only when owned, and the base runs last.
    /// </summary>
    public override void Dispose()
    {
        DetachSandbox();
        if (_classicViewModel is INotifyPropertyChanged notifyPropertyChanged)
            notifyPropertyChanged.PropertyChanged -= OnClassicPropertyChanged;
        if (_disposeClassic && _classicViewModel is IDisposable disposable)
            disposable.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// The one handler shared by every Attach overload; it turns any OnChange into a HasChanges
    /// notification.
    /// </summary>
    private void OnSandboxChanged() => RaisePropertyChanged(nameof(HasChanges));

    /// <summary>
    /// Clears all seven shared view model slots, not only the sandbox, and unhooks each before
    /// nulling it.
    /// </summary>
    private void DetachSandbox()
    {
        if (_sandbox is not null) _sandbox.OnChange -= OnSandboxChanged;
        _sandbox = null;
        if (_timeCards is not null) _timeCards.OnChange -= OnSandboxChanged;
        _timeCards = null;
        if (_fieldTickets is not null) _fieldTickets.OnChange -= OnSandboxChanged;
        _fieldTickets = null;
        if (_billings is not null) _billings.OnChange -= OnSandboxChanged;
        _billings = null;
        if (_users is not null) _users.OnChange -= OnSandboxChanged;
        _users = null;
        if (_prospects is not null) _prospects.OnChange -= OnSandboxChanged;
        _prospects = null;
        if (_standardReqs is not null) _standardReqs.OnChange -= OnSandboxChanged;
        _standardReqs = null;
    }

    /// <summary>
    /// A null property name means everything changed. HasChanges and DisplayName are both forwarded
    /// because both depend on the classic instance, and other property names are ignored.
    /// </summary>
    private void OnClassicPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(HasChanges) or nameof(DisplayName) or null)
        {
            RaisePropertyChanged(nameof(HasChanges));
            RaisePropertyChanged(nameof(DisplayName));
        }
    }
}
