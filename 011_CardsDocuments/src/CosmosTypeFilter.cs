/*
 * Builds Cosmos SQL filter fragments on the docType field from a query alias and a parameter name.
 * It also tells whether a property name is either discriminator. Clause picks the fragment for an
 * operation and returns null when no fragment fits.
 */
using System;

namespace Cards.Documents;

/// <summary>Shared parity matrix for Cosmos <c>docType</c> LINQ and SQL.</summary>
public static class CosmosTypeFilter
{
    public const string Property = "docType";

    /// <summary>The legacy discriminator used by numeric-ID documents.</summary>
    public const string LegacyProperty = "_type";

    public static string Equals(string alias, string parameterName) =>
        alias + "." + Property + " = @" + parameterName;

    /// <summary>
    /// Negated forms also require the field to exist, so a document with no docType is left out
    /// instead of counting as "not equal".
    /// </summary>
    public static string NotEquals(string alias, string parameterName) =>
        "(IS_DEFINED(" + alias + "." + Property + ")" +
        " AND " + alias + "." + Property + " != @" + parameterName + ")";

    public static string ArrayContains(string alias, string parameterName) =>
        "ARRAY_CONTAINS(@" + parameterName + ", " + alias + "." + Property + ")";

    public static string NotArrayContains(string alias, string parameterName) =>
        "(IS_DEFINED(" + alias + "." + Property + ") AND NOT" +
        " ARRAY_CONTAINS(@" + parameterName + ", " + alias + "." + Property + "))";

    /// <summary>
    /// Accepts the current or the legacy discriminator name with a case-sensitive match. Null gives
    /// false.
    /// </summary>
    public static bool IsTypeProperty(string propertyName)
    {
        if (propertyName == null) return false;
        return string.Equals(propertyName, Property, StringComparison.Ordinal) ||
               string.Equals(propertyName, LegacyProperty, StringComparison.Ordinal);
    }

    /// <summary>
    /// ArrayContains and NotArrayContains only produce a fragment for an Array property; any other
    /// combination returns null, which callers must handle.
    /// </summary>
    public static string? Clause(OperationType operation, PropertyType propertyType,
        string alias, string parameterName)
    {
        switch (operation)
        {
            case OperationType.Equals:
                return Equals(alias, parameterName);
            case OperationType.NotEquals:
                return NotEquals(alias, parameterName);
            case OperationType.ArrayContains when propertyType == PropertyType.Array:
                return ArrayContains(alias, parameterName);
            case OperationType.NotArrayContains when propertyType == PropertyType.Array:
                return NotArrayContains(alias, parameterName);
            default:
                return null;
        }
    }
}
