using System.Security.Claims;

namespace Cards.Documents.Authorization;

/// <summary>
/// The cards_user for the test account. Built in memory on every request and
/// handed back by ValidateAuth without being written anywhere.
///
/// No user record is stored for the account, so there is none to find. Writing one
/// would make the privilege the thing carried between runs.
///
/// Its privilege is given, not stored. ResolveRoles accepts names only from
/// RoleTypes, ResolveRoleLevel gives Create/Modify when a level is configured, otherwise Read,
/// and company comes from DORRIRIO_TEST_COMPANY_ID or the harness default.
/// </summary>
public static class TestAuthUser
{
	public const string Id = "user~testbot";

	public const string DisplayName = "Test Bot";

	public static user Create(IEnumerable<string> roles, string companyId, string level = null)
	{
		// Read unless a level is given. Privilege to modify or remove data must be configured explicitly.
		var resolvedLevel = string.IsNullOrWhiteSpace(level) ? "Read" : level.Trim();

		var user = new user
		{
			Id = Id,
			Email = TestAuthToken.Email,
			username = TestAuthToken.Email,
			DisplayName = DisplayName,
			IsActive = true,
			UserType = UserType.CLAIMS,
			CompanyId = string.IsNullOrWhiteSpace(companyId) ? TestAuthMode.DefaultCompanyId : companyId.Trim()
		};

		// The same level is used for each role; an empty roles list gives a user with no Role
		// claims.
		foreach (var role in roles)
		{
			user.Claims.Add(new Claim
			{
				Name = "Role",
				Value = role,
				Level = resolvedLevel
			});
		}

		return user;
	}
}
