/*
 * Backs a user-administration screen. LoadAsync merges the users returned by the user service with
 * the repository's pending new and deleted users, and the view then picks one user and edits its
 * fields and claims. Claims are split into "Role" claims and all others, and that split is rebuilt
 * whenever the current user changes or a claim is added or removed. Edits are written straight
 * onto the user objects. HasChanges, SaveAsync, ConfirmCloseAsync and DiscardChanges only consider
 * users whose Ids were recorded in _ownIds. Mutating members raise OnChange so the view
 * re-renders, and busy-state changes are forwarded the same way until Dispose unhooks them.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using ClipboardService = Calteto.Blazor.ClipboardService;

namespace Dorririo.UI.ViewModels;

public class UserManagerViewModel : IDisposable, IShellCloseable
{
    private readonly IUserService _userService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly ActiveData _active;
    private readonly ClipboardService _clipboard;
    /// <summary>
    /// Exposed through UserTypes via Cast&lt;UserType&gt;() to supply the user-type choices.
    /// </summary>
    private readonly UserTypes _userTypes = new();
    public event Action? OnChange;
    /// <summary>
    /// Sorted by Name once per instance; FormatRoleName looks entries up by Value, not by Name.
    /// </summary>
    public IReadOnlyList<RoleType> RoleItems { get; } =
        CardsAuthorization.RoleTypes.OrderBy(s => s.Name).ToList();
    public IReadOnlyList<RoleType> ClaimTypeItems { get; } =
        ClaimNames.AllTypes.OrderBy(c => c.Name).ToList();
    public IReadOnlyList<string> Levels { get; } =
        Level.Levels.OrderBy(l => l).ToList();
    private List<user> _users = [];
    private user? _currentUser;
    /// <summary>
    /// Ids of users this instance loaded or created, compared ordinally; it limits which repository
    /// changes count toward HasChanges and which DiscardChanges drops.
    /// </summary>
    private readonly HashSet<string> _ownIds = new(StringComparer.Ordinal);
    private List<Claim> _roles = [];
    private List<Claim> _claims = [];
    public UserManagerViewModel(
        IUserService userService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator,
        ActiveData active,
        ClipboardService clipboard)
    {
        _userService = userService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _active = active;
        _clipboard = clipboard;
        // Forwards busy-state changes so the view refreshes IsBusy-dependent buttons; Dispose
        // removes this handler, otherwise BusyService keeps calling into this instance.
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;

    public string Title => "Users";

    public IReadOnlyList<user> Users => _users;
    public IReadOnlyList<Claim> Roles => _roles;
    public IReadOnlyList<Claim> Claims => _claims;
    public IEnumerable<UserType> UserTypes => _userTypes.Cast<UserType>();

    Claim? _selectedRole;
    /// <summary>
    /// The setter is private; every change rebuilds Roles and Claims and clears a selected role or
    /// claim that no longer belongs to the new user.
    /// </summary>
    public user? CurrentUser
    {
        get => _currentUser;
        private set
        {
            _currentUser = value;
            RefreshClaimLists();
            Notify();
        }
    }

    public Claim? SelectedRole
    {
        get => _selectedRole;
        set { _selectedRole = value; Notify(); }
    }

    private Claim? _selectedClaim;

    public Claim? SelectedClaim
    {
        get => _selectedClaim;
        set { _selectedClaim = value; Notify(); }
    }

    public bool IsEnabled => CurrentUser is not null && !IsBusy;
    public bool CanAddUser => !IsBusy;
    public bool CanRemoveUser => CurrentUser is not null && !IsBusy;
    /// <summary>
    /// Recomputed on each read by asking the repository for pending user changes, filtered by Owns.
    /// </summary>
    public bool HasChanges => ShellDocumentClose.HasUnsavedChanges<user>(_locator.Repository(), Owns);
    /// <summary>
    /// A null user, null Id or empty Id yields false, because a null length compares as not greater
    /// than zero.
    /// </summary>
    private bool Owns(user? u) =>
        u?.Id?.Length > 0 && _ownIds.Contains(u.Id);
    /// <summary>
    /// Users with a null or empty Id are skipped, and a duplicate Id is ignored by the set.
    /// </summary>
    private void Own(IEnumerable<user> items)
    {
        foreach (user u in items)
            if (!string.IsNullOrEmpty(u?.Id))
                _ownIds.Add(u.Id);
    }
    public bool CanSave => !IsBusy && HasChanges;
    public bool CanCopyPermissions => CurrentUser is not null && !IsBusy;
    /// <summary>
    /// Also depends on whether the signed-in user may use permission testing, independently of the
    /// selected user.
    /// </summary>
    public bool CanViewAsCurrentUser =>
        PermissionTestLogic.CanUsePermissionTesting(_active.AuthenticatedUser)
        && CurrentUser is not null && !IsBusy;

    public bool CanAddRole => IsEnabled;
    public bool CanRemoveRole => IsEnabled && SelectedRole is not null;
    public bool CanAddClaim => IsEnabled;
    public bool CanRemoveClaim => IsEnabled && SelectedClaim is not null;
    /// <summary>
    /// The field setters ignore writes when no user is selected and otherwise modify the selected
    /// user object in place.
    /// </summary>
    public string Email
    {
        get => CurrentUser?.Email ?? "";
        set { if (CurrentUser is { } u) { u.Email = value; Notify(); } }
    }
    public string DisplayName
    {
        get => CurrentUser?.DisplayName ?? "";
        set { if (CurrentUser is { } u) { u.DisplayName = value; Notify(); } }
    }
    /// <summary>
    /// A null value is ignored, so the type can be changed but not cleared from here.
    /// </summary>
    public UserType? UserType
    {
        get => CurrentUser?.UserType;
        set { if (CurrentUser is { } u && value.HasValue) { u.UserType = value.Value; Notify(); } }
    }

    public bool IsActive
    {
        get => CurrentUser?.IsActive ?? false;
        set { if (CurrentUser is { } u) { u.IsActive = value; Notify(); } }
    }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // The selection is remembered by Id because the reloaded list may hold different
                // instances; if the Id is missing after reload, the selection becomes null.
                string? selectedId = CurrentUser?.Id;
                var loaded = await _userService.Users();
                var repo = _locator.Repository();
                // A user deleted locally but not yet saved can still come back from the service,
                // so its Id is collected here and filtered out below.
                var deleted = repo.DeletedItems<user>().Select(u => u.Id).ToHashSet(StringComparer.Ordinal);
                // StoreItems registers the loaded users in the repository, pending new users are
                // appended, and Distinct drops entries that compare equal. For example, 5 loaded
                // users plus 1 new user, with 1 user deleted, gives a list of 5.
                _users = repo.StoreItems(loaded).Where(u => u is not null)
                    .Concat(repo.NewItems<user>())
                    .Distinct()
                    .Where(u => !deleted.Contains(u.Id))
                    .ToList();
                Own(_users);
                CurrentUser = selectedId is null ? null : _users.FirstOrDefault(u => u.Id == selectedId);
            }
            catch (Exception ex)
            {
                // Load errors are shown, not rethrown, and the list and selection keep their
                // previous values.
                _snackbar.Add($"Error loading users: {ex.Message}", Severity.Error);
            }
        });

        // Runs after the busy block ends, so the view sees IsBusy already false.
        Notify();
    }

    public async Task SaveAsync()
    {
        if (!CanSave)
            return;

        await _busy.While(async () =>
        {
            try
            {
                // Success is judged afterwards by HasChanges: if owned users still have pending
                // changes, the result is reported as a failure.
                await SaveRepositoryAsync();

                if (!HasChanges)
                    _snackbar.Add("Saved.", Severity.Success);
                else
                    _snackbar.Add("Save failed.", Severity.Error);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    public void Select(user user)
    {
        CurrentUser = user;
    }

    public void AddUser()
    {
        if (!CanAddUser)
            return;

        user user = new()
        {
            CompanyId = _locator.GetCompanyId()
        };

        // The Id must exist before Own runs, because Own skips users with an empty Id.
        user.SetNewId();
        _locator.Repository().StoreNew(user);

        // Without this step, the new user would fall outside Owns and HasChanges would ignore it.
        Own(new[] { user });
        _users.Add(user);
        CurrentUser = user;
    }

    public void RemoveUser()
    {
        if (CurrentUser is not { } target)
            return;

        // Clearing the selection first empties the role and claim lists before the user is
        // removed.
        CurrentUser = null;
        // Records a pending deletion in the repository, which LoadAsync later filters out until
        // the deletion is saved.
        _locator.Repository().Delete(target);
        _users.Remove(target);
        Notify();
    }

    public void AddRole()
    {
        if (CurrentUser is not { } target)
            return;

        // Role claims are identified solely by the exact Name "Role", so this claim is placed in
        // Roles by RefreshClaimLists.
        Claim claim = new() { Name = "Role" };
        target.AddClaim(claim);
        RefreshClaimLists();
        SelectedRole = claim;
        Notify();
    }

    public void RemoveRole()
    {
        if (SelectedRole is not { } claim)
            return;

        // After the refresh, SelectedRole no longer appears in Roles and is cleared.
        CurrentUser?.RemoveClaim(claim);
        RefreshClaimLists();
        Notify();
    }

    public void AddClaim()
    {
        if (CurrentUser is not { } target)
            return;

        // SetClaimName does not rebuild the lists, so a claim renamed to "Role" stays in Claims
        // until the next refresh.
        Claim claim = new();
        target.AddClaim(claim);
        RefreshClaimLists();
        SelectedClaim = claim;
        Notify();
    }

    public void RemoveClaim()
    {
        if (SelectedClaim is not { } claim)
            return;

        CurrentUser?.RemoveClaim(claim);
        RefreshClaimLists();
        Notify();
    }

    /// <summary>
    /// Permission test: apply the selected user's permissions. The real login stays
    /// signed in.
    /// </summary>
    public async Task ViewAsCurrentUserAsync()
    {
        // The Can check is repeated here because the view may call this method directly.
        if (CurrentUser is not { } target || !CanViewAsCurrentUser)
            return;

        await _busy.While(() =>
        {
            // Sets the permission override on ActiveData to the target user's permissions; the
            // work is synchronous, so a completed task is returned.
            _active.SetPermissionOverride(target);
            _snackbar.Add($"Now viewing as {target.DisplayName} ({target.Email}). " +
                          "Your Azure login is unchanged.", Severity.Success);
            return Task.CompletedTask;
        });

        Notify();
    }

    /// <summary>Copies the current user's permissions to the clipboard as JSON.</summary>
    public async Task CopyPermissionsAsync()
    {
        if (CurrentUser is not { } target || !CanCopyPermissions)
            return;

        await _busy.While(async () =>
        {
            try
            {
                // Serialization and clipboard failures are both caught below and shown as a
                // snackbar message.
                string json = UserPermissionsExport.ToJson(target);
                await _clipboard.CopyToClipboardAsync(json);
                _snackbar.Add("Permissions copied to the clipboard.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Copy failed: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    /// <summary>
    /// Each setter turns null into an empty string, edits the claim in place, and notifies the
    /// view.
    /// </summary>
    public void SetRoleValue(Claim claim, string? value)
    {
        claim.Value = value ?? "";
        Notify();
    }

    public void SetRoleLevel(Claim claim, string? level)
    {
        claim.Level = level ?? "";
        Notify();
    }

    public void SetClaimName(Claim claim, string? name)
    {
        claim.Name = name ?? "";
        Notify();
    }

    public void SetClaimValue(Claim claim, string? value)
    {
        claim.Value = value ?? "";
        Notify();
    }

    public void SetClaimLevel(Claim claim, string? level)
    {
        claim.Level = level ?? "";
        Notify();
    }

    /// <summary>
    /// Raises OnChange only, for views that changed something outside these setters.
    /// </summary>
    public void Touch()
    {
        Notify();
    }

    /// <summary>
    /// A blank value gives an empty string; otherwise the Name of the item whose Value matches
    /// ordinally is returned, or the value itself. For example, "x" with no matching item returns
    /// "x".
    /// </summary>
    public static string FormatRoleName(string? value, IEnumerable<RoleType> items)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";
        return items.FirstOrDefault(item => string.Equals(item.Value, value, StringComparison.Ordinal))?.Name ?? value;
    }

    public static string FormatClaimName(string? name, IEnumerable<RoleType> items)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "";
        return items.FirstOrDefault(item => string.Equals(item.Value, name, StringComparison.Ordinal))?.Name ?? name;
    }

    /// <summary>
    /// Falls back from DisplayName to Email to a fixed placeholder, skipping whitespace-only
    /// values.
    /// </summary>
    public string ListLabel(user user)
    {
        if (!string.IsNullOrWhiteSpace(user.DisplayName))
            return user.DisplayName;
        if (!string.IsNullOrWhiteSpace(user.Email))
            return user.Email;
        return "(new user)";
    }

    /// <summary>
    /// Assigns the lists and selection fields directly without notifying; callers raise OnChange
    /// themselves.
    /// </summary>
    private void RefreshClaimLists()
    {
        user? user = CurrentUser;
        _roles = user?.Claims.Where(claim => claim.Name == "Role").ToList() ?? [];
        _claims = user?.Claims.Where(claim => claim.Name != "Role").ToList() ?? [];

        if (_selectedRole is not null && !_roles.Contains(_selectedRole))
            _selectedRole = null;
        if (_selectedClaim is not null && !_claims.Contains(_selectedClaim))
            _selectedClaim = null;
    }

    /// <summary>Writes pending user adds/edits/deletes.</summary>
    protected virtual Task SaveRepositoryAsync() =>
        ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());

    /// <summary>
    /// Shell save path: saves through SaveAsync and uses HasChanges to decide the result.
    /// </summary>
    Task<bool> IShellCloseable.SaveAsync() =>
        ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);

    /// <summary>
    /// The prompt has three outcomes: true saves and reports whether that succeeded, false discards
    /// and allows closing, and null cancels the close.
    /// </summary>
    public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
    {
        if (!HasChanges) return true;
        var result = await prompt();
        if (result == true)
            return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
        if (result == false)
        {
            DiscardChanges();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drops pending changes for owned users only, then empties the list and selection, so
    /// LoadAsync must run again to repopulate them.
    /// </summary>
    public void DiscardChanges()
    {
        ShellDocumentClose.DiscardPending<user>(_locator, _locator.Repository(), Owns);
        _users = [];
        CurrentUser = null;
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    string IShellCloseable.DisplayName => Title;

    bool IShellCloseable.HasUnsavedChanges => HasChanges;

    /// <summary>
    /// Must be called once the view is done, so BusyService drops its reference to Notify.
    /// </summary>
    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
