/*
 * Holds the figures that GetBetterNest compares to rank two nests. Lengths are doubles and counts
 * are ints.
 */
namespace Calteto.Nesting
{
    public class LiveStats
    {
        public int UnNestedPartCount { get; set; }
        public double UnNestedPartTotalLength { get; set; }
        public double NestedPartTotalLength { get; set; }
        public int NestedPartCount { get; set; }
        public double NestedStockTotalLength { get; set; }
        public double AvailableUnNestedColumnsRemAverage { get; set; }
    }
}
