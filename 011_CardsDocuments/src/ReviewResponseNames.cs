using System.Reflection;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>Display text for a reviewer's response, read off the same JsonStringEnumMemberName the API writes (SubmittalStatusNames.cs).</summary>
public static class ReviewResponseNames
{
  public static string DisplayName( this ReviewResponse response )
  {
    // Read by reflection from the enum field; a value with no field, such as an undefined number,
    // yields null here.
    var name = typeof( ReviewResponse ).GetField( response.ToString() )
               ?.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name;

    // fall back to the enum name when there is no JsonStringEnumMemberName
    if ( !string.IsNullOrEmpty( name ) )
      return name;

    // Enum name as text, or the number itself for an undefined value.
    return response.ToString();
  }

  /// <summary>All responses, for a Submittals form that lets the user pick the answer.</summary>
  public static System.Collections.Generic.IReadOnlyList<ReviewResponse> All { get; } = Enum.GetValues<ReviewResponse>();
}
