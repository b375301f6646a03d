namespace Cards.Services;

using Cards.Documents;
using Calteto.Repository;

/// <summary>
/// Convenience accessors for session state held by <see cref="ActiveData"/> in a scope.
/// </summary>
public static class IContainerExtensions
{
	/// <summary>
	/// Returns the current user.
	/// </summary>
	public static user? CurrentUser(this IServiceProvider c) => c.ActiveData().CurrentUser;

	/// <summary>
	/// Returns the authenticated user.
	/// </summary>
	public static user? AuthenticatedUser(this IServiceProvider c) => c.ActiveData().AuthenticatedUser;

	/// <summary>
	/// Sets the current user.
	/// </summary>
	/// <param name="c">Service provider.</param>
	/// <param name="u">User.</param>
	public static void SetCurrentUser(this IServiceProvider c, user u) => c.ActiveData().SetUser(u);

	/// <summary>
	/// Sets the permission override for the current user.
	/// </summary>
	/// <param name="c">Service provider.</param>
	/// <param name="u">User.</param>
	public static void SetPermissionOverride(this IServiceProvider c, user u) => c.ActiveData().SetPermissionOverride(u);

	/// <summary>
	/// Clears the permission override.
	/// </summary>
	public static void ClearPermissionOverride(this IServiceProvider c) => c.ActiveData().ClearPermissionOverride();

	/// <summary>
	/// Logs out the current user.
	/// </summary>
	public static void LogoutUser(this IServiceProvider c) => c.ActiveData().LogoutUser();

	/// <summary>
	/// Resolves <see cref="ActiveData"/> from a scoped provider.
	/// </summary>
	public static ActiveData ActiveData(this IServiceProvider c) => c.Resolve<ActiveData>();
}
