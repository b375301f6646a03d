/*
 * View model for editing users. It loads users from the user service into the repository and an
 * observable list, tracks the selected user, and splits that user's claims into roles and other
 * claims. Commands add or remove users and claims, copy the selected user's permissions as JSON to
 * the clipboard, and switch the app to view as the selected user. Roles, Claims and the Can
 * properties are computed from CurrentUser, so every mutation raises their change notifications by
 * hand.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Graph;
using Cards.Services;
using DorriRio;
using Dorririo.ViewModels;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Shell;

public class UserManagerViewModel : CardsViewModelBase
{
    public UserManagerViewModel(IUserService loginService) : base(loginService.Locator)
    {
        _userTypes = new UserTypes();
        this.loginService = loginService;
        Users = new ObservableCollection<user>();
        LoadUsers();
    }

    public override string DisplayName { get => "Users"; }

    public async Task LoadUsers()
    {
        // Users go into the repository as well as the list, and the whole collection is replaced,
        // so bindings are notified through the Users setter.
        var users = await loginService.Users();
        Repository.LoadAll(users);
        Users = new ObservableCollection<user>(users);
    }

    public ObservableCollection<user> Users
    {
        get => _users;
        private set => Set(ref _users, value);
    }

    public user CurrentUser
    {
        get => _currentUser;
        set
        {
            // Each dependent computed property is announced here because none of them raise
            // notifications themselves.
            Set(ref _currentUser, value);
            RaisePropertyChanged(nameof(IsEnabled));
            RaisePropertyChanged(nameof(CanCopyPermissions));
            RaisePropertyChanged(nameof(CanViewAsCurrentUser));
            RaisePropertyChanged(nameof(Roles));
            RaisePropertyChanged(nameof(Claims));
        }
    }

    public async Task ViewAsCurrentUser()
    {
        var target = CurrentUser;
        // The permission check uses the signed-in user, not the target; without permission or with
        // no selection, this does nothing.
        if (!PermissionTestLogic.CanUsePermissionTesting(AuthenticatedUser()) || target is null)
            return;

        await Busy(() =>
        {
            Locator.Current.SetPermissionOverride(target);
            return Task.CompletedTask;
        });
    }

    public bool CanViewAsCurrentUser =>
        PermissionTestLogic.CanUsePermissionTesting(AuthenticatedUser()) && CurrentUser is not null;

    public bool CanCopyPermissions => CurrentUser is not null;

    public void CopyPermissions() =>
        Busy(CopyPermissionsAsync);

    public async Task CopyPermissionsAsync()
    {
        var target = CurrentUser;
        if (target is null) return;
        // Serialization runs on the thread pool, and the clipboard is written after the await
        // completes.
        var json = await Task.Run(() => UserPermissionsExport.ToJson(target));
        Locator.ClipboardService().SetText(json);
    }

    public IEnumerable<Claim> Roles =>
        CurrentUser?.Claims.Where(c => c.Name == ClaimNames.Role) ?? Enumerable.Empty<Claim>();
    public IEnumerable<Claim> Claims =>
        CurrentUser?.Claims.Where(c => c.Name != ClaimNames.Role) ?? Enumerable.Empty<Claim>();

    public void AddUser()
    {
        // A new user gets the current company id and a fresh id, is registered with the repository
        // as new, then appended and selected.
        var user = new user();
        user.CompanyId = CompanyId();
        user.SetNewId();
        Repository.StoreNew(user);
        Users.Add(user);
        CurrentUser = user;
    }

    public void RemoveUser()
    {
        var removed = CurrentUser;
        if (removed is not null)
        {
            // The selection is cleared first, so dependent properties drop the user before it is
            // deleted and removed from the list.
            CurrentUser = null;
            Repository.Delete(removed);
            Users.Remove(removed);
        }
    }

    public override bool IsEnabled => CurrentUser != null;

    public void AddClaim()
    {
        CurrentUser?.AddClaim(new Claim());
        RaisePropertyChanged(nameof(Claims));
    }

    public void AddRole()
    {
        CurrentUser?.AddClaim(new Claim { Name = "Role" });
        RaisePropertyChanged(nameof(Roles));
    }

    /// <summary>
    /// SelectedRole and SelectedClaim share one field, so each setter also notifies the other; the
    /// Remove methods check the claim's Name so each acts only on its own kind.
    /// </summary>
    public Claim SelectedRole
    {
        get => _selectedClaim;
        set { Set(ref _selectedClaim, value); RaisePropertyChanged(nameof(SelectedClaim)); }
    }
    public Claim SelectedClaim
    {
        get => _selectedClaim;
        set { Set(ref _selectedClaim, value); RaisePropertyChanged(nameof(SelectedRole)); }
    }

    public void RemoveClaim()
    {
        if (SelectedClaim != null && SelectedClaim.Name != ClaimNames.Role)
        {
            CurrentUser?.RemoveClaim(SelectedClaim);
            RaisePropertyChanged(nameof(Claims));
        }
    }

    public void RemoveRole()
    {
        if (SelectedRole != null && SelectedRole.Name == ClaimNames.Role)
        {
            CurrentUser?.RemoveClaim(SelectedRole);
            RaisePropertyChanged(nameof(Roles));
        }
    }
    public UserTypes UserTypes => _userTypes;
    public IEnumerable<RoleType> RoleItems() => CardsAuthorization.RoleTypes.OrderBy(s => s.Name);
    public IEnumerable<RoleType> ClaimTypes() => ClaimNames.AllTypes.OrderBy(c => c.Name);
    /// <summary>
    /// Level names are sorted as strings with the default comparer.
    /// </summary>
    public IEnumerable<string> Levels() => Level.Levels.OrderBy(l => l);


    IUserService loginService;

    ObservableCollection<user> _users;
    user _currentUser;
    UserTypes _userTypes;
    Claim _selectedClaim;
}
