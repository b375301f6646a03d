/*
 * Immutable row holding one bid's number, name, customer, estimator, date, amount, status and job
 * number.
 */
namespace Dorririo.UI.Bids.Recap;

public sealed record BidRecapListRow(
    string BidNumber,
    string Name,
    string Customer,
    string Estimator,
    DateTime Date,
    decimal Amount,
    string Status,
    string JobNumber);
