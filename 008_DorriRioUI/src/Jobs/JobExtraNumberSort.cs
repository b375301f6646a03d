/*
 * Gives grids one shared comparer that passes both values to a natural string comparer, with
 * non-string values arriving there as null.
 */
using System.Collections.Generic;
using Calteto.Tools;

namespace Dorririo.UI.Jobs;

/// Natural sort for extra numbers ("2" before "10").
public sealed class JobExtraNumberSort : IComparer<object?>
{
    public static readonly JobExtraNumberSort Instance = new();
    static readonly NaturalComparer Natural = new();

    public int Compare( object? x, object? y )
    {
        return Natural.Compare( x as string, y as string );
    }
}
