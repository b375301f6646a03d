using Cards.Documents;
using System;
using System.Linq;
using Calteto.Repository;

namespace Dorririo.UI.Components;

/// <summary>
/// Page routes for linked records; "" when no route can be built.
/// </summary>
public static class TaskGlueRoutes
{
	public static string For(SearchWrapper row)
	{
		// Escaped once up front; a missing number becomes "", so every numbered route below falls
		// through to "".
		var number = Uri.EscapeDataString(row.Number ?? "");
		return row.DocType switch
		{
			"Job" when number.Length > 0 => "/job/" + number,
			"Bid" when number.Length > 0 => "/bid/" + number,
			"Purchase Order" when number.Length > 0 => "/po/" + number,
			"Work Order" when number.Length > 0 => "/wo/" + number,
			"Shipper" when number.Length > 0 => "/shipper/" + number,
			// Submittals open the route of the job they belong to.
			"Submittal" when row.Item is jobSubmittal submittal
				&& SubmittalJobRoute(submittal.jobNumber) is string submittalRoute
				&& submittalRoute.Length > 0 => submittalRoute,
			// Work scopes have no human number; the stored id is the
			// record key.
			"Scope" => "/scope/" + Uri.EscapeDataString(row.Id ?? ""),
			_ => ""
		};
	}

	/// <summary>
	/// Route for a stored glue row, from the linked id's document type
	/// (<see cref="Glue.LinkToId"/> via
	/// <see cref="GenericsService.DocumentTypeFromId"/>) and the number in
	/// its display text. Mirrors <see cref="For(SearchWrapper)"/>'s per-type
	/// mapping; no navigation happens here.
	/// </summary>
	public static string ForGlue(Glue glue)
	{
		var linkedId = glue.LinkToId ?? "";
		// Ids without '~' are not looked up, so DocumentTypeFromId is never asked about them and
		// the result is "".
		if (linkedId.IndexOf('~') < 0)
			return "";
		var documentType = GenericsService.DocumentTypeFromId(linkedId)?.Name;
		var number = Uri.EscapeDataString(RouteNumber(glue.DisplayText));
		// These cases use the type names returned by DocumentTypeFromId, which differ from the
		// DocType labels that For matches on.
		return documentType switch
		{
			"job" when number.Length > 0 => "/job/" + number,
			"bid" when number.Length > 0 => "/bid/" + number,
			"purchaseorder" when number.Length > 0 => "/po/" + number,
			"workorder" when number.Length > 0 => "/wo/" + number,
			"shipper" when number.Length > 0 => "/shipper/" + number,
			// Work scopes have no human number; the stored id is
			// the record key.
			"WorkScope" when linkedId.Length > 0 => "/scope/" + Uri.EscapeDataString(linkedId),
			// Submittals route by their own job number, same as For().
			"jobSubmittal" => SubmittalJobRoute(
				SubmittalOpenRequests.JobNumberFromGlue(Cards.Documents.TaskGlueSearch.NumberLine(glue.DisplayText))),
			_ => ""
		};
	}

	/// <summary>Exact job route for a submittal, or "" when it cannot say which job owns it.</summary>
	public static string SubmittalJobRoute(string jobNumber)
		=> string.IsNullOrWhiteSpace(jobNumber) ? "" : "/job/" + Uri.EscapeDataString(jobNumber.Trim());

	/// <summary>Number line: strip a "PO# "/"WO# "/"Shipper# " prefix, else take it whole.</summary>
	private static string RouteNumber(string text)
	{
		var line = Cards.Documents.TaskGlueSearch.NumberLine(text).Trim();
		// Prefixes are tried in order and only the first match is stripped, e.g. "PO# 1234"
		// becomes "1234".
		foreach (var prefix in new[] { "PO# ", "WO# ", "Shipper# " })
			if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				return line[prefix.Length..].Trim();
		return line;
	}
}
