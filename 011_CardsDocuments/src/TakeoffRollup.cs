/*
 * Holds the totals that Calculate returns for a takeoff, plus a list of drawing counts by status.
 */
#nullable enable

namespace Cards.Documents;

public sealed class TakeoffRollup
	{
	public int Drawings { get; init; }
	public int SupersededDrawings { get; init; }
	public int Assemblies { get; init; }
	public int AssemblyQuantity { get; init; }
	public int Parts { get; init; }
	public int PieceQuantity { get; init; }
	public decimal Weight { get; init; }
	/// <summary>
	/// True when Weight may be short because some current part has no definition, or has a zero
	/// weight that was not entered manually.
	/// </summary>
	public bool WeightUnknown { get; init; }
	public decimal LengthFeet { get; init; }
	public int CutQuantity { get; init; }
	public int ShippedQuantity { get; init; }
	public IReadOnlyList<TakeoffStatusCount> StatusCounts { get; init; } = Array.Empty<TakeoffStatusCount>();
	}

public sealed class TakeoffStatusCount
	{
	public string Status { get; init; } = string.Empty;
	public int Drawings { get; init; }
	}
