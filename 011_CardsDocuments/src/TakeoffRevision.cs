/*
 * Decides which drawings, assemblies and parts are current in a takeoff and totals them. A drawing
 * is current when it is neither superseded nor flagged revision-pending through an extra string
 * property; assemblies and parts only need to be unsuperseded. PieceQuantity and Calculate both
 * total parts but filter differently: the first drops parts tied to known excluded assemblies or
 * drawings, while the second keeps only parts whose assembly sits on a current drawing. Counts are
 * summed in long and capped at int.MaxValue.
 */
#nullable enable
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class TakeoffRevision
	{
	public const string SupersededLabel = "Superseded";
	public const string RevisionPendingProperty = "mcpRevisionPending";

	public static bool IsRevisionPending(drawing drawing)
		{
		// Only the exact lowercase text "true" counts; other casing or a missing value means not
		// pending.
		return drawing != null && string.Equals(
			drawing.AdditionalStringData(RevisionPendingProperty), "true", StringComparison.Ordinal);
		}

	public static IEnumerable<drawing> Current(this IEnumerable<drawing> drawings)
		{
		return drawings.Where(drawing => drawing != null && !drawing.superseded && !IsRevisionPending(drawing));
		}

	public static IEnumerable<assembly> Current(this IEnumerable<assembly> assemblies)
		{
		return assemblies.Where(assembly => assembly != null && !assembly.superseded);
		}

	public static IEnumerable<part> Current(this IEnumerable<part> parts)
		{
		return parts.Where(part => part != null && !part.superseded);
		}

	/// <summary>
	/// Total pieces across current (non-superseded) drawings, assemblies, and parts.
	/// Pass the loaded assemblies and drawings so parts under superseded assemblies,
	/// under superseded drawings, or on revision-pending drawings are excluded.
	/// </summary>
	public static int PieceQuantity(
		IEnumerable<part> parts,
		IEnumerable<assembly>? assemblies = null,
		IEnumerable<drawing>? drawings = null)
	{
		var supersededAssemblyIds = new HashSet<string>(StringComparer.Ordinal);
		var drawingIdByAssemblyId = new Dictionary<string, string>(StringComparer.Ordinal);
		if (assemblies != null)
		{
			foreach (var asm in assemblies)
			{
				if (asm == null || asm.Id.IsEmpty())
					continue;

				drawingIdByAssemblyId[asm.Id] = asm.drawingId ?? string.Empty;
				if (asm.superseded)
					supersededAssemblyIds.Add(asm.Id);
			}
		}

		var excludedDrawingIds = new HashSet<string>(StringComparer.Ordinal);
		if (drawings != null)
		{
			foreach (var drw in drawings)
			{
				if (drw == null || drw.Id.IsEmpty())
					continue;
				if (drw.superseded || IsRevisionPending(drw))
					excludedDrawingIds.Add(drw.Id);
			}
		}

		long total = 0;
		foreach (var part in parts)
		{
			if (part == null || part.superseded)
				continue;
			if (part.assemblyId.NotEmpty() && supersededAssemblyIds.Contains(part.assemblyId))
				continue;
			// A part is still counted when its assembly is not in the supplied list, when that
			// assembly has no drawing id, or when its drawing is not in the supplied list.
			if (part.assemblyId.NotEmpty()
				&& drawingIdByAssemblyId.TryGetValue(part.assemblyId, out var drawingId)
				&& drawingId.NotEmpty()
				&& excludedDrawingIds.Contains(drawingId))
				continue;

			total += part.quan;
		}

		// Example: two parts of quan 2,000,000,000 sum to 4,000,000,000 in the long total and
		// return int.MaxValue.
		return total > int.MaxValue ? int.MaxValue : (int)total;
	}

	public static void ClearSuperseded(this IJobItem item)
		{
		switch (item)
			{
			case drawing drawingItem:
				drawingItem.superseded = false;
				drawingItem.previousRevisionId = null;
				break;
			case assembly assemblyItem:
				assemblyItem.superseded = false;
				break;
			case part partItem:
				partItem.superseded = false;
				break;
			}
		}

	public static bool ExcludedFromCalculations(part part, ILocator? loc)
		{
		// A null or superseded part is excluded; a part whose assembly cannot be found counts as
		// included.
		if (part == null || part.superseded)
			return true;

		var asm = partEX.assembly(part, loc!);
		if (asm == null)
			return false;
		if (asm.superseded)
			return true;

		// A missing drawing counts as not superseded, and only the superseded flag is checked
		// here.
		return AssemblyEX.Drawing(asm, loc!)?.superseded ?? false;
		}

	public static TakeoffRollup Calculate(
		IEnumerable<drawing> drawings,
		IEnumerable<assembly> assemblies,
		IEnumerable<part> parts,
		IReadOnlyDictionary<string, partdef>? defsById)
		{
		// Materialized once because the drawings are enumerated twice, once for current drawings
		// and once for the superseded count.
		var drawingList = drawings as IList<drawing> ?? drawings.ToList();
		var currentDrawings = drawingList.Where(drawing => !drawing.superseded && !IsRevisionPending(drawing)).ToList();
		var currentIds = currentDrawings.Select(drawing => drawing.Id).ToHashSet(StringComparer.Ordinal);
		// Assemblies must point at a current drawing and parts at a current assembly, so a part on
		// a revision-pending drawing drops out even when neither it nor its assembly is
		// superseded.
		var currentAssemblies = assemblies.Where(assembly => !assembly.superseded && currentIds.Contains(assembly.drawingId)).ToList();
		var assemblyIds = currentAssemblies.Select(assembly => assembly.Id).ToHashSet(StringComparer.Ordinal);
		var currentParts = parts.Where(part => !part.superseded && assemblyIds.Contains(part.assemblyId)).ToList();

		decimal totalWeight = 0m;
		decimal totalFeet = 0m;
		long totalPieces = 0;
		long totalCut = 0;
		foreach (var part in currentParts)
			{
			totalPieces += part.quan;
			totalCut += CutQuantity(part);
			var def = ResolveDef(part, defsById);
			if (def != null)
				{
				// Weight is the definition's weight times quantity: weight 12.5 with quan 4 adds
				// 50. Parts without a definition still add to the piece and cut counts.
				totalWeight += def.weight * part.quan;
				if (def.length != 0)
					totalFeet += Length.New(def.length).DecimalFeet * part.quan;
				}
			}

		long assemblyQty = 0;
		long shippedQty = 0;
		foreach (var assembly in currentAssemblies)
			{
			assemblyQty += assembly.quan;
			shippedQty += ShippedQuantity(assembly);
			}

		var statusCounts = currentDrawings
			.GroupBy(drawing => drawing.takeoffStatus?.Display() ?? TakeoffStatus.AUTO.Display())
			.OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
			.Select(group => new TakeoffStatusCount { Status = group.Key, Drawings = group.Count() })
			.ToList();

		return new TakeoffRollup
			{
			Drawings = currentDrawings.Count,
			SupersededDrawings = drawingList.Count(drawing => drawing.superseded),
			Assemblies = currentAssemblies.Count,
			AssemblyQuantity = Clamp(assemblyQty),
			Parts = currentParts.Count,
			PieceQuantity = Clamp(totalPieces),
			Weight = totalWeight,
			LengthFeet = totalFeet,
			CutQuantity = Clamp(totalCut),
			ShippedQuantity = Clamp(shippedQty),
			StatusCounts = statusCounts,
			WeightUnknown = currentParts.Any(part =>
				{
				var def = ResolveDef(part, defsById);
				// Weight is flagged unknown when any current part lacks a definition, or when its
				// definition has zero weight that was not entered manually.
				return def == null || (!def.manualWeight && def.weight == 0m);
				})
			};
		}

	public static int CutQuantity(part part)
		{
		var historyTotal = 0;
		if (part.CutStatus != null)
			{
			foreach (var status in part.CutStatus)
				historyTotal += status?.cutQuan ?? 0;
			}

		// Takes the larger of the stored count and the summed history: cutQuan 3 with history
		// entries of 2 and 2 gives 4.
		return Math.Max(part.cutQuan, historyTotal);
		}

	public static int ShippedQuantity(assembly assembly)
		{
		if (assembly.WorkOrderHistory == null)
			return 0;

		var total = 0;
		foreach (var tracker in assembly.WorkOrderHistory)
			total += tracker?.shipQuan ?? 0;
		return total;
		}

	private static partdef? ResolveDef(part part, IReadOnlyDictionary<string, partdef>? defsById)
		{
		// The part's own loaded definition wins over the lookup by defId.
		if (part.def != null)
			return part.def;
		if (defsById == null || part.defId.IsEmpty())
			return null;

		return defsById.TryGetValue(part.defId, out var def) ? def : null;
		}

	private static int Clamp(long value)
		{
		return value > int.MaxValue ? int.MaxValue : (int)value;
		}
	}
