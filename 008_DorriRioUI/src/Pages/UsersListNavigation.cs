namespace Dorririo.UI.Pages;

/// <summary>
/// Works out which row of the users list a navigation key should move to.
/// </summary>
public static class UsersListNavigation
{
    /// <summary>
    /// Returns the row index to select, or null when the key is not a navigation key or the list is
    /// empty.
    /// </summary>
    public static int? Target(string key, int index, int count)
    {
        if (count <= 0)
            return null;

        // Arrow moves clamp to the ends rather than wrapping, so ArrowDown on the last of 5 rows
        // stays at 4.
        return key switch
        {
            "ArrowDown" => Math.Min(index + 1, count - 1),
            "ArrowUp"   => Math.Max(index - 1, 0),
            "Home"      => 0,
            "End"       => count - 1,
            _           => null
        };
    }
}
