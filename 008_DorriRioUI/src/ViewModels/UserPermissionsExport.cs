using System.Text.Json;
using Cards.Documents;

namespace Dorririo.ViewModels;

/// <summary>A user's permissions (their roles and other claims) as indented JSON, for the clipboard.</summary>
public static class UserPermissionsExport
{
    public static string ToJson(user target) => JsonSerializer.Serialize(new
    {
        target.DisplayName,
        target.Email,
        UserType = target.UserType.ToString(),
        target.IsActive,
        Claims = (target.Claims ?? []).Select(c => new { c.Name, c.Value, c.Level }),
    }, new JsonSerializerOptions { WriteIndented = true });
}
