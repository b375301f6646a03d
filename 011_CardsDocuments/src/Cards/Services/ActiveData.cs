using System.Threading.Tasks;
using System;

namespace Cards.Services;

using Cards.Documents;
using Calteto.Repository;

/// <summary>
/// Holds the signed-in user and an optional permission override, and keeps the static
/// CardsAuthorization.User pointed at whichever of the two currently applies.
/// </summary>
public class ActiveData
{
    #region protected
    user? _authenticatedUser;
    user? _permissionOverrideUser;
    #endregion

    /// <summary>
    /// Fires after the signed-in user changes (login, logout, overrides).
    /// </summary>
    public event System.Action? EffectiveUserChanged;

    public void SetUser(user u)
    {
        _authenticatedUser = u;
        _permissionOverrideUser = null; // fresh login clears any previous override
        // Sync runs before the event is raised, so handlers already see the new user in
        // CardsAuthorization.
        SyncAuthorizationUser();
        EffectiveUserChanged?.Invoke();
    }

    public void SetPermissionOverride(user u)
    {
        _permissionOverrideUser = u;
        SyncAuthorizationUser();
        EffectiveUserChanged?.Invoke();
    }

    public void ClearPermissionOverride()
    {
        // Passing null clears the override, so CurrentUser falls back to the authenticated user.
        // The gate is still re-synced and the event still fires.
        SetPermissionOverride(null!);
    }

    public void LogoutUser()
    {
        _authenticatedUser = null;
        _permissionOverrideUser = null;
        // Both users are null here, so the gate is set to null directly, which gives the same
        // result as syncing.
        CardsAuthorization.User = null;
        _company = null;
        EffectiveUserChanged?.Invoke();
    }

    public bool HasPermissionOverride => _permissionOverrideUser is not null;

    /// <summary>
    /// The real signed-in user — ignores any permission override.
    /// </summary>
    public virtual user? AuthenticatedUser => _authenticatedUser;

    /// <summary>
    /// The user whose rights apply: the override user while an override is
    /// active, otherwise the authenticated user.
    /// </summary>
    public virtual user? CurrentUser => _permissionOverrideUser ?? _authenticatedUser;

    /// <summary>
    /// Keep the static authorization gate in step with the effective user.
    /// </summary>
    void SyncAuthorizationUser()
    {
        CardsAuthorization.User = CurrentUser;
        _company = null;
    }

    Company? _company;
    public async Task<Company> CurrentCompany(IServiceProvider sp)
    {
        // The company is loaded once and then reused until the effective user changes.
        var company = _company;
        if (company == null)
        {
            _company = company = await LoadCompany(sp);
        }
            
            
        return company;
    }

    public async Task<Company> LoadCompany(IServiceProvider sp)
    {
        var service = sp.Resolve<IUserService>();
        return await service.Company();
    }

    string? _companyId;
    /// <summary>
    /// The override user's company wins while an override is active. The manually set id is used
    /// only when there is no current user or that user has no CompanyId.
    /// </summary>
    public virtual string CompanyId => CurrentUser?.CompanyId ?? _companyId!;

    /// <summary>
    /// Sets the company used when there is no current user.
    /// </summary>
    public void SetCompanyIdManually(string companyId) => _companyId = companyId;
}
