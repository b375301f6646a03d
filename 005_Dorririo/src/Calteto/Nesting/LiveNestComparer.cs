/*
 * Chooses between two nests by scoring the figures their Stats() calls return. Each criterion
 * gives points to one nest, and the nest with more points is returned.
 */
namespace Calteto.Nesting
{
    public static class LiveNestComparer
    {
        /// <summary>
        /// If the scores are equal, nest2 is returned. For example, nest1 nests more part length
        /// (+2), but nest2 has the higher remnant average (+3). Then nest1 wins 4 to 3 only if it
        /// also uses less stock and leaves less unnested.
        /// </summary>
        public static LiveNest GetBetterNest(this LiveNest nest1, LiveNest nest2)
        {
            var stats1 = nest1.Stats();
            var stats2 = nest2.Stats();

            int nest1Better = 0;
            int nest2Better = 0;

            // Nested part length is worth 2 points. Part count is checked only when the lengths
            // are exactly equal, and is worth 1 point.
            if (stats1.NestedPartTotalLength > stats2.NestedPartTotalLength)
            {
                nest1Better += 2;
            }
            else if (stats2.NestedPartTotalLength > stats1.NestedPartTotalLength)
            {
                nest2Better += 2;
            }
            else if (stats1.NestedPartCount > stats2.NestedPartCount)
            {
                nest1Better++;
            }
            else if (stats2.NestedPartCount > stats1.NestedPartCount)
            {
                nest2Better++;
            }

            // Using less stock and leaving less part length unnested each earn 1 point.
            if (stats1.NestedStockTotalLength < stats2.NestedStockTotalLength)
            {
                nest1Better++;
            }
            else if (stats2.NestedStockTotalLength < stats1.NestedStockTotalLength)
            {
                nest2Better++;
            }

            if (stats1.UnNestedPartTotalLength < stats2.UnNestedPartTotalLength)
            {
                nest1Better++;
            }
            else if (stats2.UnNestedPartTotalLength < stats1.UnNestedPartTotalLength)
            {
                nest2Better++;
            }


            // This is worth 3 points, the heaviest criterion. Because of >=, equal averages give
            // the points to nest1.
            if (stats1.AvailableUnNestedColumnsRemAverage >= stats2.AvailableUnNestedColumnsRemAverage)
            {
                nest1Better += 3;
            }
            else if (stats2.AvailableUnNestedColumnsRemAverage >= stats1.AvailableUnNestedColumnsRemAverage)
            {
                nest2Better += 3;
            }

            return (nest1Better > nest2Better) ? nest1 : nest2;
        }
    }
}
