/*
 * Lets an administrator view the application as another user, chosen by email, by setting or
 * clearing a permission override on the locator. The override-related properties hold no state of
 * their own: each read resolves ActiveData afresh. So after Apply or ClearOverride changes the
 * override, RefreshOverrideState must raise change notifications for all five of them, or bindings
 * keep showing stale values.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using Calteto.Repository;
using Dorririo.ViewModels;

namespace DorriRio.Shell
{
    /// <summary>
    /// Developer / functional-test hook: runs the user interface under another
    /// user's identity without changing the Azure login.
    /// </summary>
    public class PermissionTestViewModel : CardsViewModelBase
    {
        private readonly IUserService _userService;
        private string _email = string.Empty;
        private string _statusMessage = string.Empty;

        public PermissionTestViewModel(IUserService userService) : base(userService.Locator)
        {
            _userService = userService;
            // Raised at construction so bindings pick up an override that may already be active.
            RefreshOverrideState();
        }

        public override string DisplayName => "Permission Testing";

        // The email typed by the admin developer; only consulted on Apply.
        public string Email
        {
            get => _email;
            // CanApply depends on Email, so its notification is raised only when Set reports a
            // real change.
            set { if (Set(ref _email, value)) RaisePropertyChanged(nameof(CanApply)); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => Set(ref _statusMessage, value);
        }

        public bool HasOverride => Locator.Current.Resolve<ActiveData>().HasPermissionOverride;

        public string? OverrideDisplayName => HasOverride ? Locator.Current.Resolve<ActiveData>().CurrentUser?.DisplayName : null;

        public string? OverrideEmail => HasOverride ? Locator.Current.Resolve<ActiveData>().CurrentUser?.Email : null;

        /// <summary>
        /// Both conditions must hold: an administrator with Email "  " still gets false, because
        /// whitespace-only input counts as empty.
        /// </summary>
        public bool CanApply => PermissionTestLogic.CanUsePermissionTesting(AuthenticatedUser()) && !string.IsNullOrWhiteSpace(Email);

        public bool CanClearOverride => HasOverride;

        // Looks the typed email up against the whole user list. Only an administrator
        // may use the feature.
        public async Task Apply()
        {
            // Checked again here so Apply refuses non-administrators even when it is called
            // without consulting CanApply.
            if (!PermissionTestLogic.CanUsePermissionTesting(AuthenticatedUser()))
            {
                StatusMessage = "Only administrators can use permission testing.";
                return;
            }
            await Busy(async () =>
            {
                var all = await _userService.Users();
                // The fetched users are loaded into Repository before the lookup, which receives
                // both the repository and the list.
                Repository.LoadAll(all);
                var target = PermissionTestLogic.FindUserByEmail(Repository, all, Email);
                if (target == null)
                {
                    // A miss leaves any existing override in place and only reports the trimmed
                    // email.
                    StatusMessage = $"No user found with email '{Email.Trim()}'.";
                    return;
                }
                Locator.Current.SetPermissionOverride(target);
                // "Authenticated user" deliberately keeps the Azure account.
                StatusMessage = $"Now viewing as {target.DisplayName} ({target.Email}). Your Azure login is unchanged.";
                // Raised after the override is set so the override name, email and button states
                // reflect the new user.
                RefreshOverrideState();
            });
        }

        public void ClearOverride()
        {
            Locator.Current.ClearPermissionOverride();
            StatusMessage = "Permission override cleared. Viewing with your own permissions.";
            RefreshOverrideState();
        }

        private void RefreshOverrideState()
        {
            RaisePropertyChanged(nameof(HasOverride));
            RaisePropertyChanged(nameof(OverrideDisplayName));
            RaisePropertyChanged(nameof(OverrideEmail));
            RaisePropertyChanged(nameof(CanApply));
            RaisePropertyChanged(nameof(CanClearOverride));
        }
    }
}
