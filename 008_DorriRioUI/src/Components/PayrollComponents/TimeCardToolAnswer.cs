/*
 * Immutable record pairing a date with a decimal minute count.
 */
namespace Dorririo.UI.Components.PayrollComponents;

public sealed record TimeCardToolAnswer(DateTime Date, decimal Minutes);
