using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    /// <summary>
    /// User maintenance: the user list with each user's details, permissions (roles)
    /// and claims.
    /// </summary>
    /// <remarks>
    /// A thin view: it renders <see cref="UserManagerViewModel"/> and carries
    /// no business logic. The toolbar holds the maintenance commands
    /// (<c>New</c> / <c>Delete</c>), a <c>Save</c>, View As User and Copy
    /// permissions; the permission and claim grids each have their own
    /// Add / Delete tools.
    /// </remarks>
    [Authorize]
    [Route("/admin/users")]
    public partial class UsersPage : InjectedViewModelComponentBase<UserManagerViewModel>
    {
        private readonly Dictionary<user, ElementReference> _entries = new(ReferenceEqualityComparer.Instance);

        [Inject] public ActiveData? Active { get; set; }

        /// <summary>Optional shared session the view model is attached to.</summary>
        [Parameter]
        public IUsersSession? Session { get; set; }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            AttachSession();
        }

        protected override async Task OnInitializedAsync()
        {
            // Attaches before loading so the session holds the view model before any data arrives.
            // OnParametersSet attaches again when the Session parameter changes.
            AttachSession();
            // Users without admin access get no data loaded. The markup also hides the page behind
            // AdminOnly.
            if (!AdminAccess.IsAllowed(Active!.AuthenticatedUser))
                return;

            await VM.LoadAsync();
        }

        private void AttachSession()
        {
            if (VM is null)
                return;
            Session?.Attach(VM);
        }

        private void Select(user user)
            => VM.Select(user);

        /// <summary>
        /// Moves the selection through <see cref="UserManagerViewModel.Users"/> for the
        /// keys <c>UsersListNavigation</c> maps, then focuses the newly selected entry.
        /// </summary>
        internal async Task OnEntryKeyDown(KeyboardEventArgs e, user current)
        {
            // Snapshot so the index and the target are taken from the same sequence.
            var list = VM.Users.ToList();
            var index = list.IndexOf(current);
            // A negative index means the focused entry is no longer in the list, for example after
            // a reload.
            if (index < 0 || list.Count == 0)
                return;

            var target = UsersListNavigation.Target(e.Key, index, list.Count);
            // A null target means the key is not mapped. The same index means the selection is
            // already at an edge, so nothing changes and nothing re-renders.
            if (target is null || target == index)
                return;

            var next = list[target.Value];
            Select(next);
            // Renders the new selection before focusing, so the highlight and aria-current move
            // together with the focus.
            StateHasChanged();

            // The entry may have no reference yet if it has not been rendered.
            if (_entries.TryGetValue(next, out var reference))
            {
                try
                {
                    await reference.FocusAsync();
                }
                catch (Exception ex) when (ex is InvalidOperationException or JSException
                    or TaskCanceledException)
                {
                    // Entry gone after the re-render - nothing to focus.
                }
            }
        }

        private void OnSelectedRoleChanged(Claim role)
            => VM.SelectedRole = role;

        private void OnSelectedClaimChanged(Claim claim)
            => VM.SelectedClaim = claim;

        // --- Toolbar -------------------------------------------------------

        private void AddUser() => VM.AddUser();

        private void RemoveUser() => VM.RemoveUser();

        private Task Save() => VM.SaveAsync();

        private Task ViewAsCurrentUser() => VM.ViewAsCurrentUserAsync();

        private Task CopyPermissions() => VM.CopyPermissionsAsync();

        // --- Permissions / Claims -----------------------------------------

        private void AddRole() => VM.AddRole();

        private void RemoveRole() => VM.RemoveRole();

        private void AddClaim() => VM.AddClaim();

        private void RemoveClaim() => VM.RemoveClaim();
    }
}
