namespace Dorririo.UI.Shell
{
    /// <summary>Decides when ShellHost may mount its toolbar/body stack.</summary>
    public static class ShellHostPolicy
    {
        public static bool ShouldMountDataShell(bool isLoggedIn, bool hasCurrentUser, bool routeUsesRouterBody)
        {
            // All three must hold; routes that render their own body never get the toolbar stack.
            return isLoggedIn && hasCurrentUser && !routeUsesRouterBody;
        }
    }
}
