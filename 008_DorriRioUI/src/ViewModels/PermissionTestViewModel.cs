using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using global::Cards.Documents;
using global::Cards.Services;
using global::Calteto.Repository;
using MudBlazor;

namespace Dorririo.UI.ViewModels;

/// <summary>Page model that lets an administrator experiment with different users'
/// permissions without signing out. Changes reported by
/// <see cref="ActiveData.EffectiveUserChanged"/> are passed on through <see cref="OnChange"/>.</summary>
public class PermissionTestViewModel : IDisposable
{
    // The email the administrator has typed.
    private string _email = string.Empty;

    // Status shown to the administrator after applying or clearing.
    private string _statusMessage = string.Empty;

    private readonly IUserService _userService;
    private readonly ActiveData _activeData;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    /// <summary>Initializes a new instance of <see cref="PermissionTestViewModel"/>
    /// and subscribes to <see cref="ActiveData.EffectiveUserChanged"/>.</summary>
    public PermissionTestViewModel(
        IUserService userService,
        ActiveData activeData,
        ISnackbar snackbar,
        ILocator locator)
    {
        _userService = userService;
        _activeData = activeData;
        _snackbar = snackbar;
        _locator = locator;
        // Subscribing here pairs with the unsubscribe in Dispose; without Dispose the shared
        // ActiveData keeps this page alive and keeps calling OnChange after the page is gone.
        _activeData.EffectiveUserChanged += OnEffectiveUserChanged;
    }

    /// <summary>Raised whenever the page should refresh.</summary>
    public event Action? OnChange;

    /// <summary>The page title.</summary>
    public string Title => "Permission Testing";

    /// <summary>The email the administrator has typed.</summary>
    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            Notify();
        }
    }

    /// <summary>Status shown to the administrator after applying or clearing.</summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set
        {
            _statusMessage = value;
            Notify();
        }
    }

    /// <summary>True while the effective user is a test stand-in rather than the real one.</summary>
    public bool HasOverride => _activeData.HasPermissionOverride;

    /// <summary>Display name of the overridden user; null when no override is active.</summary>
    public string? OverrideDisplayName => HasOverride ? _activeData.CurrentUser?.DisplayName : null;

    /// <summary>Email of the overridden user; null when no override is active.</summary>
    public string? OverrideEmail => HasOverride ? _activeData.CurrentUser?.Email : null;

    /// <summary>True when the authenticated (real) administrator is allowed to use
    /// permission testing.</summary>
    public bool CanUse => PermissionTestLogic.CanUsePermissionTesting(_activeData.AuthenticatedUser);

    /// <summary>Header text describing whose permissions are currently active.</summary>
    public string UserDisplayName =>
        PermissionTestLogic.FormatUserName(_activeData.AuthenticatedUser, _activeData.CurrentUser, _activeData.HasPermissionOverride);

    /// <summary>Looks up the user named by email and applies their permissions
    /// as a <see cref="ActiveData"/> override. Reports a message on
    /// unknown emails or service failure.</summary>
    public async Task ApplyAsync()
    {
        // The check uses the authenticated user, not the current one, so an administrator viewing
        // as a non-administrator can still apply a different user.
        if (!CanUse)
        {
            StatusMessage = "Only administrators can use permission testing.";
            _snackbar.Add(StatusMessage, Severity.Warning);
            return;
        }
        try
        {
            var users = await _userService.Users();
            // The lookup goes through the unscoped repository (null id), not a page-scoped one.
            var match = PermissionTestLogic.FindUserByEmail(
                _locator.Repository(null),
                users,
                Email);
            if (match is null)
            {
                // The message echoes the trimmed email, so stray spaces in the input do not show
                // up in the text.
                StatusMessage = $"No user found with email '{Email.Trim()}'.";
                _snackbar.Add(StatusMessage, Severity.Error);
                // The StatusMessage setter has already notified; this call fires OnChange a second
                // time, after the snackbar is queued.
                Notify();
                return;
            }

            // This may raise EffectiveUserChanged, which also calls Notify, so the page can
            // refresh before StatusMessage is updated.
            _activeData.SetPermissionOverride(match);
            StatusMessage =
                $"Now viewing as {match.DisplayName} ({match.Email}). Your Azure login is unchanged.";
            _snackbar.Add(StatusMessage, Severity.Success);
            Notify();
        }
        catch (Exception ex)
        {
            // Any failure, including from the user service, is shown to the administrator as raw
            // exception text.
            StatusMessage = ex.Message;
            _snackbar.Add(StatusMessage, Severity.Error);
            Notify();
        }
    }

    /// <summary>Returns the view to the signed-in administrator's own permissions.</summary>
    public void ClearOverride()
    {
        // Clearing runs even when no override is active, and it still reports success.
        _activeData.ClearPermissionOverride();
        StatusMessage = "Permission override cleared. Viewing with your own permissions.";
        _snackbar.Add(StatusMessage, Severity.Info);
        Notify();
    }

    private void OnEffectiveUserChanged() => Notify();

    private void Notify() => OnChange?.Invoke();

    /// <summary>Detaches the page from <see cref="ActiveData.EffectiveUserChanged"/>.</summary>
    public void Dispose() => _activeData.EffectiveUserChanged -= OnEffectiveUserChanged;
}
