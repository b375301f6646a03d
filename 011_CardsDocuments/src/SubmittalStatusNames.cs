using System.Reflection;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>Display text for <see cref="SubmittalStatus"/>, read off the same JsonStringEnumMemberName the API writes (LaborCategoryNames.cs).</summary>
public static class SubmittalStatusNames
{
  public static string DisplayName( this SubmittalStatus status )
  {
    // Same reflection lookup as ReviewResponseNames; an undefined value has no field and falls
    // back below.
    var name = typeof( SubmittalStatus ).GetField( status.ToString() )
               ?.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name;

    // fall back to the enum name when there is no JsonStringEnumMemberName
    if ( !string.IsNullOrEmpty( name ) )
      return name;

    // Enum name as text, or the number itself for an undefined value.
    return status.ToString();
  }

  /// <summary>For a Submittals form's status dropdown.</summary>
  public static System.Collections.Generic.IReadOnlyList<SubmittalStatus> All { get; } = Enum.GetValues<SubmittalStatus>();
}
