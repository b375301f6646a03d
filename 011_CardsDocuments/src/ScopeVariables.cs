/*
 * Lists the placeholder tokens that scope text can contain. Each token has a description, the item
 * levels that supply its value and how that value is formatted. Supported collects all six
 * definitions in one list for lookup or display.
 */
using System.Collections.Generic;

namespace Cards.Documents;

/// <summary>
/// Record equality compares all four strings, so two definitions with identical text are equal.
/// </summary>
public sealed record ScopeVariableDefinition( string Token, string Description, string Levels, string Formatting );

public static class ScopeVariables
{
  public static readonly ScopeVariableDefinition Quantity = new(
    "[quan]",
    "Quantity for the rendered item.",
    "bid and bidPrice: 1; bidGroup: totalquan; bidPart: quan.",
    "Current-culture general decimal; no unit." );

  public static readonly ScopeVariableDefinition Total = new(
    "[total]",
    "Calculated total for the rendered item.",
    "bid, bidPrice, bidGroup, and bidPart when Calculation is available.",
    "Current-culture currency format." );

  public static readonly ScopeVariableDefinition Reference = new(
    "[ref]",
    "Reference value.",
    "bidGroup and bidPart.",
    "Text; an unset value renders empty." );

  /// <summary>
  /// Has the same levels and formatting as Reference, giving a second token for the same value.
  /// </summary>
  public static readonly ScopeVariableDefinition ReferenceLong = new(
    "[reference]",
    "Alias for [ref].",
    "bidGroup and bidPart.",
    "Text; an unset value renders empty." );

  public static readonly ScopeVariableDefinition Notes = new(
    "[notes]",
    "Notes value.",
    "bidGroup and bidPart.",
    "Text; an unset value renders empty." );

  public static readonly ScopeVariableDefinition Description = new(
    "[description]",
    "Group or part mark.",
    "bidGroup and bidPart.",
    "Text; an unset value renders empty." );

  /// <summary>
  /// The order here is the order callers see, and a new definition must also be added here to be
  /// listed.
  /// </summary>
  public static IReadOnlyList<ScopeVariableDefinition> Supported { get; } =
    [ Quantity, Total, Reference, ReferenceLong, Notes, Description ];
}
