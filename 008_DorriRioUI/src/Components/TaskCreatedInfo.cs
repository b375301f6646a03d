/*
 * Formats task creation details for display; an unset (default) date or a null user becomes an
 * empty string.
 */
using System;
using System.Globalization;
using Cards.Documents;

namespace Dorririo.UI.Components;

public static class TaskCreatedInfo
{
    public static string DateText(DateTime value)
    {
        return value == default ? string.Empty : value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
    }

    public static string ByText(UserLink user)
    {
        return user?.ToString() ?? string.Empty;
    }
}
