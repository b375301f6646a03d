/*
 * Chooses which parts to place on a stock length so that as little of it as possible is left over.
 * ColumnGenerator groups the parts by length and handles trivial cases in CheckObvious. Otherwise
 * it fills a table with one row per single piece, shortest first, and one column per goal length.
 * Each cell keeps the column found for that goal so far, and the greatest cell is returned.
 * GenerateWithPart forces one part into the column and fills the rest of the space with a smaller
 * generator. Extentions provides the dictionary bookkeeping (Deduct, Increase, Clone) and grouping
 * used around them.
 */
namespace Calteto.Nesting
{
    public class BestResult
    {
        public NestPart? addToColumn, newQuantity, removeFromColumn;
        
        /// <summary>
        /// Sums addToColumn and newQuantity only; a null field adds nothing and removeFromColumn is
        /// not counted.
        /// </summary>
        public double TotalLength
        {
            get
            {
                double rtn = 0;
                if (addToColumn != null)
                    rtn += addToColumn.TotalLength;
                if (newQuantity != null)
                    rtn += newQuantity.TotalLength;
                return rtn;
            }
        }
    }

    public class BruteForceNest
    {
        /// <summary>
        /// Lengths of the parts to nest, one entry per piece from AsSingles, filled by Nest.
        /// </summary>
        IList<double> unnested;
        IList<double> _stock;
        IDictionary<double, ColumnPossibilities> possibleColumns;

        public BruteForceNest()
        {
            possibleColumns = new Dictionary<double, ColumnPossibilities>();
        }

        /// <summary>
        /// Flattens stock and parts into plain length lists, replacing any lists from an earlier
        /// call, then runs MakeAllColumns; the value returned is null.
        /// </summary>
        public LiveResult? Nest(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock)
        {
            _stock = stock.SelectMany(s => s.AsSingles()).Select(s => s.length).ToList();

            unnested = parts.SelectMany(p => p.AsSingles()).Select(p => p.length).ToList();
            MakeAllColumns();

            return null;
        }

        void MakeAllColumns()
        {
            // Each distinct stock length is visited once, whatever its count.
            var stockSizes = _stock.Distinct().ToList();
            for (int i=0; i<stockSizes.Count; i++)
            {
                var length = stockSizes[i];
                
            }
        }
    }

    /// <summary>
    /// Collects candidate columns for one stock length and reports which of them can be built from
    /// a given pool of part lengths.
    /// </summary>
    public class ColumnPossibilities
    {
        double _length;
        List<NestColumn> _columns = new List<NestColumn>();
        public ColumnPossibilities(double length)
        {
            _length = length;
        }

        public void AddPossibility(NestColumn col)
        {
            // Only columns of exactly this length are kept, and Contains (NestColumn's equality)
            // keeps the same column from being added twice.
            if (col.length == _length && !_columns.Contains(col))
                _columns.Add(col);
        }

        public NestColumn SmallestRem()
        {
            return SmallestRem(_columns);
        }

        /// <summary>
        /// Lowest remainder wins, and on equal remainders the column with more parts wins; an empty
        /// sequence gives null from FirstOrDefault.
        /// </summary>
        public NestColumn SmallestRem(IEnumerable<NestColumn> columns)
        {
            return columns.OrderBy(c => c.rem).ThenByDescending(c => c.PartCount).FirstOrDefault();
        }

        /// <summary>
        /// Lazily yields each stored column whose parts can all be taken from parts.
        /// </summary>
        public IEnumerable<NestColumn> Useable(IEnumerable<double> parts)
        {
            foreach(var col in _columns)
            {
                if (Useable(col, parts))
                    yield return col;
            }
        }

        /// <summary>
        /// Checks multiset containment: every part length of col must match a distinct entry in a
        /// working copy of parts, which is removed as it is used. With parts [10, 10, 20], a column
        /// of [10, 10] passes, while [10, 10, 10] fails on the third 10.
        /// </summary>
        bool Useable(NestColumn col, IEnumerable<double> parts)
        {
            // Copied so that the removals leave the caller's sequence untouched.
            var copy = parts.ToList();
            var colLengths = col.AllPartLengths().ToList();
            foreach (var l in colLengths)
            {
                if (copy.Contains(l))
                    copy.Remove(l);
                else
                    return false;
            }
            return true;
        }
    }

    public class ColumnGenerator
    {
        double size;
        /// <summary>
        /// One entry per distinct length with summed quan; Deduct lowers an entry's quan in place.
        /// </summary>
        IDictionary<double, NestPart> _parts;
        /// <summary>
        /// One step delegate per table cell, rebuilt by PopulateActions on each Generate;
        /// FillColumn switches finished cells to GenerateNothing.
        /// </summary>
        Generate[,] actions;

        public ColumnGenerator(double size, IEnumerable<NestPart> parts)
        {
            this.size = size;
            // Parts longer than size are dropped, and GroupParts merges equal lengths, so
            // ToDictionary never meets a duplicate key.
            _parts = parts.Where(p => p.length <= size).GroupParts().ToDictionary(p => p.length);
        }


        /// <summary>
        /// With usePartLength above zero, that length is forced into the column; zero or less runs
        /// the plain search.
        /// </summary>
        public static NestColumn Best(double size, IEnumerable<NestPart> parts, double usePartLength = 0)
        {
            var gen = new ColumnGenerator(size, parts);
            if (usePartLength > 0)
                return gen.GenerateWithPart(usePartLength);

            return gen.GenerateBest();
        }

        /// <summary>
        /// Takes the dictionary as given, without the length filter or grouping of the public
        /// constructor; GenerateWithPart passes it a reduced clone.
        /// </summary>
        private ColumnGenerator(double size, IDictionary<double, NestPart> parts)
        {
            this.size = size;
            _parts = parts;
        }

        public NestColumn? GenerateBest()
        {
            // smallest comes back as the ceiling of the shortest part length, or 0 when there are
            // no parts.
            var obvious = CheckObvious(out double smallest);
            if (obvious != null && obvious.rem < 0)
                throw new Exception("Col rem < 0");
            if (obvious != null)
                return obvious;

            return Generate(smallest);
        }

        /// <summary>
        /// Returns a finished column for the cases that need no search, or null. length, when
        /// given, is a part that must fit; one longer than size gives an empty column.
        /// </summary>
        NestColumn? CheckObvious(out double smallest, double length = 0)
        {
            smallest = 0;

            if (_parts.Count == 0)
                return new NestColumn(size); //column with no parts

            // Rounded up, so a shortest part of 12.3 gives 13; this same value sets the table
            // spacing in Generate.
            smallest = Math.Ceiling(_parts.Keys.Min(p => p));
            if (smallest > size || length > size)
            {   //no parts fit; yield an empty column
                return new NestColumn(size);
            }

            var totalLength = _parts.Values.Sum(p => p.quan * p.length);
            // The test is strictly less than, so parts totalling exactly size fall through to the
            // later checks and the table search.
            if (totalLength < size) //all parts fit in one column
                return new NestColumn(size, _parts.Values);

            // This is the shortest part; if even it equals size then every part does, and a single
            // part fills the column exactly.
            var partSize = _parts.Values.OrderBy(k => k.length).First();
            if (partSize.length == size) //single part is full size
                return new NestColumn(size, new NestPart(1, partSize.length));


            return null;
        }

        /// <summary>
        /// Table search. Goal lengths step by factor, and each row adds one more single piece,
        /// shortest first. Cell (i, j) holds the column built from pieces 0..i at or below goal j,
        /// and sizes holds its item length. Rows run in order and columns left to right within a
        /// row, so a cell's left and upper neighbours are set before it.
        /// </summary>
        NestColumn Generate(double smallest)
        {
            // The spacing is half the shortest part, but never below a tenth of size. For size 100
            // and smallest 30 the factor is 15, giving ceil(100/15) = 7 columns with goals 15, 30
            // … 90 and a last goal capped to 100. For smallest 4 the factor is 10, giving 10
            // columns.
            var factor = smallest/2;
            var factorX = size / 10d;
            if (smallest < factorX)
                factor = factorX;

            int columns = (int)Math.Ceiling(size / factor);
            // Ordering before AsSingles gives one row per piece, shortest first.
            var partList = _parts.Values.OrderBy(p => p.length).AsSingles().ToList();
            int rows = partList.Count();
            PopulateActions(rows, columns);

            var partColumns = new NestColumn[rows, columns];
            var sizes = new double[rows, columns];

            int i = -1;
            foreach (var part in partList)
            {
                i++;
                for (int j = 0; j < columns; j++)
                {
                    var goalLength = (j + 1) * factor;
                    // The last goal can overshoot, for example 7 × 15 = 105, so it is capped at
                    // size.
                    goalLength = Math.Min(goalLength, size);
                    actions[i, j].Invoke(partColumns, sizes, i, j, goalLength, size, part);
                }
            }
            // Every cell is a candidate, chosen by NestColumn's own ordering; ReGroupParts then
            // runs on the chosen column.
            var rslt = partColumns.Cast<NestColumn>().Max();
            rslt.ReGroupParts();
            return rslt;
        }

        /// <summary>
        /// Builds a column that must hold one part of the given length. A nested generator fills
        /// the remaining space, size minus length, from the other parts, and the forced part is
        /// then appended. For size 100 and length 40, the inner search fills 60.
        /// </summary>
        public NestColumn GenerateWithPart(double length)
        {
            // The trivial cases apply here as well, and any column they return is used as is.
            var obvious = CheckObvious(out double smallest, length);
            if (obvious != null)
                return obvious;

            // Deduct lowers quan in place on the stored NestPart, so this works on Clone() rather
            // than _parts. If no entry of that length exists, Deduct returns false and nothing is
            // removed.
            var reduced = _parts.Clone();
            reduced.Deduct(length, 1);

            var gen = new ColumnGenerator(size - length, reduced);
            var bestPart = gen.GenerateBest();
            // Nothing fits beside the forced part, so the column holds only that part.
            if (bestPart.PartCount == 0)
                return new NestColumn(size, new NestPart(1, length));

            if (bestPart.rem < 0)
                throw new Exception("Column must not have a rem of null");

            var rslt = new NestColumn(size, bestPart.Parts.Concat(new NestPart[] { new(1, length) }));

            if (rslt.rem < 0)
                throw new Exception("Column must not have a rem of null");
            return rslt;

        }

        /// <summary>
        /// Assigns each cell's step by position: the corner, the rest of the first column, the rest
        /// of the first row, and GeneratePosition for the interior. Only interior cells have both a
        /// left and an upper neighbour.
        /// </summary>
        void PopulateActions(int rows, int columns)
        {
            actions = new Generate[rows, columns];
            actions[0, 0] = GenerateZeroZeroPosition;
            for (int i = 1; i < rows; i++)
            {
                actions[i, 0] = new Generate(GenerateFirstColumnPosition);
            }
            for (int i = 1; i < columns; i++)
            {
                actions[0, i] = new Generate(GenerateFirstRowPosition);
            }
            for (int row = 1; row < rows; row++)
            {
                for (int col = 1; col < columns; col++)
                {
                    actions[row, col] = new Generate(GeneratePosition);
                }
            }
        }

        /// <summary>
        /// Starts the table with an empty column, which takes the shortest part only when it fits
        /// the first goal.
        /// </summary>
        void GenerateZeroZeroPosition(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part)
        {
            if (row == 0 && column == 0)
            {
                var col = new NestColumn(size);
                columns[row, column] = col;
                if (part.length <= goalLength)
                    col.AddPart(part);
                sizes[row, column] = col.ItemTotalLength;
                return;
            }
        }

        /// <summary>
        /// Row 0 holds only the shortest part, so each cell is that part alone or empty. For size
        /// 100 and a shortest part of 20 the factor is 10. Goal 10 stays empty, and goal 20 takes
        /// the part and, as an exact hit, fills its column downward. Goal 30 copies the left cell
        /// because its size equals the part.
        /// </summary>
        void GenerateFirstRowPosition(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part)
        {
            NestColumn prevCol = columns[row, column-1];
            var prevSize = sizes[row, column-1];
            var partSize = part.length;

            if (prevSize == partSize)
            {   //same length as the previous position; carry it over
                columns[row, column] = prevCol;
                sizes[row, column] = prevSize;
                return;
            }

            if (goalLength >= partSize)
            {   //add a new column to row with this part
                var col = new NestColumn(size, part);
                columns[row, column] = col;
                sizes[row, column] = partSize;

                //column is done; fill in the rest of it with same values
                if (goalLength == partSize)
                {
                    // No cell in this column can exceed its goal, so an exact hit is copied down
                    // and those rows skip their own step.
                    FillColumn(columns, sizes, column, row, col);
                    return;
                }
            }
            else
            {   //part is longer than the goal; make a placeholder
                // A zero-length column keeps the cell non-null with size 0, which GetPreviousGoal
                // picks only when asked for a goal of 0.
                columns[row, column] = new NestColumn(0);
                sizes[row, column] = 0;
            }
        }

        /// <summary>
        /// Column 0 has the smallest goal, so a cell holds at most one part. The new part replaces
        /// the one above only if it fits and is longer; otherwise the cell above is copied.
        /// </summary>
        void GenerateFirstColumnPosition(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part)
        {
            NestColumn prevCol = columns[row - 1, column];
            var prevSize = sizes[row - 1, column];
            var partSize = part.length;
            if (goalLength >= partSize && partSize > prevSize)
            {
                var col = new NestColumn(size, part);
                columns[row, column] = col;
                sizes[row, column] = partSize;
                if (partSize == goalLength)
                {
                    FillColumn(columns, sizes, column, row, col);
                    return;
                }
            }
            else
            {   //this part does not improve on the previous row; carry it over
                columns[row, column] = prevCol;
                sizes[row, column] = prevSize;
            }
        }

        /// <summary>
        /// prevRow is the cell to the left (same pieces, smaller goal) and prevCol the cell above
        /// (same goal, one piece fewer). The larger of the two is the baseline, and the current
        /// part is tried on top of the earlier cell that best fills goalLength - partSize. When the
        /// part is longer than the goal no branch runs, and the cell keeps its defaults: a null
        /// column and size 0.
        /// </summary>
        void GeneratePosition(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part)
        {
            NestColumn prevRow = columns[row, column - 1];
            var prevRowSize = sizes[row, column - 1];
            NestColumn prevCol = columns[row - 1, column];
            var prevColSize = sizes[row - 1, column];

            var partSize = part.length;

            if (goalLength >= partSize)
            {
                // The left cell beats the one above, so a combination must exceed the left size;
                // otherwise the left cell is copied.
                if (prevRowSize > prevColSize)
                {
                    // For example, with goal 60 and part 25, cells up to 35 in the rows above are
                    // searched; a cell of 30 plus the part gives 55, used if it exceeds the left
                    // size.
                    var gPos = GetPreviousGoal(sizes, row, column, goalLength - partSize);
                    if (gPos != null
                        && sizes[gPos.row, gPos.column] + partSize > prevRowSize)
                    {
                        var col = new NestColumn(columns[gPos.row, gPos.column], part);
                        columns[row, column] = col;
                        if (col.rem < 0)
                            throw new Exception("Col rem < 0");
                        var prtSize = col.ItemTotalLength;
                        sizes[row, column] = prtSize;
                        if (goalLength == prtSize)
                        {
                            FillColumn(columns, sizes, column, row, col);
                            return;
                        }
                    }
                    else
                    {
                        var col = prevRow;
                        columns[row, column] = col;
                        sizes[row, column] = prevRowSize;
                        if (col.rem < 0)
                            throw new Exception("Col rem < 0");
                    }


                }
                else if (partSize > prevColSize && partSize <= goalLength)
                {
                    // The cell above is at least as large as the left one, and the part alone
                    // beats it, so it starts a single-part column.
                    var col = new NestColumn(size, part);
                    columns[row, column] = col;
                    if (col.rem < 0)
                        throw new Exception("Col rem < 0");
                    sizes[row, column] = col.ItemTotalLength;
                    if (goalLength == partSize)
                    {
                        FillColumn(columns, sizes, column, row, col);
                        return;
                    }
                }
                else
                {
                    // Same search as above, but measured against the cell above, since that is now
                    // the larger baseline.
                    var gPos = GetPreviousGoal(sizes, row, column, goalLength - partSize);
                    if (gPos != null
                        && sizes[gPos.row, gPos.column] + partSize > prevColSize)
                    {
                        var prevCol2 = columns[gPos.row, gPos.column];
                        // The cell found may hold no column when its own step left it unset; the
                        // part then starts a column on its own.
                        var col = prevCol2 == null ? new NestColumn(size, part) : new NestColumn(prevCol2, part);
                        columns[row, column] = col;
                        if (col.rem < 0)
                            throw new Exception("Col rem < 0");
                        var prtSize = col.ItemTotalLength;
                        sizes[row, column] = prtSize;
                        if (goalLength == prtSize)
                        {
                            FillColumn(columns, sizes, column, row, col);
                            return;
                        }

                    }
                    else
                    {
                        var col = prevCol;
                        columns[row, column] = col;
                        sizes[row, column] = prevColSize;
                        if (col.rem < 0)
                            throw new Exception("Col rem < 0");
                    }


                }
            }

        }

        /// <summary>
        /// Copies col into this column from row down to, but not including, the last row
        /// (GetUpperBound(0) is rows - 1), and sets those cells' steps to GenerateNothing. With 5
        /// rows and a hit at row 1, rows 1 to 3 are filled and row 4 still runs its own step.
        /// </summary>
        void FillColumn(NestColumn[,] columns, double[,] sizes, int column, int row, NestColumn col)
        {
            var maxRowIndex = sizes.GetUpperBound(0);
            for (int j = row; j < maxRowIndex; j++)
            {
                columns[j, column] = col;
                sizes[j, column] = col.ItemTotalLength;
                actions[j, column] = GenerateNothing;
            }
        }

        void GenerateNothing(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part)
        {

        }

        /// <summary>
        /// Searches only the rows above row, each from column down to 0, for the cell whose size
        /// best fills goal. An exact match returns at once; otherwise the largest size not above
        /// goal wins, and the first one found wins ties. A size of 0 never wins unless goal is 0,
        /// and null comes back for row 0 or when no positive size fits. With sizes 10, 25 and 30 in
        /// the row above and goal 28, 30 is too big and 25 is returned.
        /// </summary>
        public static Position? GetPreviousGoal(double[,] sizes, int row, int column, double goal)
        {
            int startCol = column;
            row--;
            var maxCol = sizes.GetUpperBound(1);
            Position? bestPos = null;
            var closestLength = 0d;

            for (int r = row; r >= 0; r--)
            {
                for (int c = startCol; c >= 0; c--)
                {
                    var length = sizes[r, c];

                    if (length == goal)
                        return new(r, c);

                    if (length <= goal && length > closestLength)
                    {
                        closestLength = length;
                        bestPos = new(r, c);
                    }
                }
                startCol = column;
            }
            return bestPos;
        }
    }

    /// <summary>
    /// Row and column of a cell in the Generate table, as returned by GetPreviousGoal.
    /// </summary>
    public class Position
    {
        public int row, column;

        public Position(int row, int column)
        {
            this.row = row;
            this.column = column;
        }
    }

    

    public static class Extentions
    {
        public static double TotalLength(this IEnumerable<NestPart> parts)
        {
            return parts.Sum(p => p.TotalLength);
        }

        /// <summary>
        /// Merges parts of equal length into new NestPart objects with summed quan, shortest first,
        /// leaving the inputs unmodified; 40 × 2 and 40 × 3 give one 40 × 5.
        /// </summary>
        public static IEnumerable<NestPart> GroupParts(this IEnumerable<NestPart> parts)
        {
            var group = parts.GroupBy(p => p.length).OrderBy(p => p.Key);
            foreach (var part in group)
            {
                int quan = part.Sum(p => p.quan);
                var length = part.Key;
                yield return new NestPart() { quan = quan, length = length };
            }
                
        }

        /// <summary>
        /// Each column counts once before grouping.
        /// </summary>
        public static IEnumerable<GroupedNestColumn> GroupedColumns(this IEnumerable<NestColumn> Results)
        {
            return GroupedColumns(Results.Select(r => new GroupedNestColumn(r, 1)));
        }

        /// <summary>
        /// Groups by length, then within a length repeatedly takes the first remaining column and
        /// gathers all that Equal it. It yields one column with their summed quan and the first
        /// one's parts, so equal columns of quan 1, 1 and 2 become one of quan 4. Each pass removes
        /// at least first, as long as Equals matches an item to itself, which is what ends the
        /// loop.
        /// </summary>
        public static IEnumerable<GroupedNestColumn> GroupedColumns(this IEnumerable<GroupedNestColumn> Results)
        {
            
            var group = Results.GroupBy(t => t.length).Select(g => g); ;
            if (group.Count() == 0)
            {
                yield break;
            }
            foreach (var g in group)
            {
                var len = g.Key;
                var items = g.ToList();
                while (items.Count > 0)
                {
                    var first = items[0];
                    var matched = items.Where(p => p.Equals(first)).ToList();
                    var quan = matched.Sum(c => c.quan);
                    yield return new GroupedNestColumn(quan, len, first.Parts);
                    foreach (var rem in matched)
                    {
                        items.Remove(rem);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps whichever of the running best and the next nest GetBetterNest returns; an empty
        /// sequence gives null.
        /// </summary>
        public static LiveNest BestNest(this IEnumerable<LiveNest> nests)
        {
            LiveNest? best = null;
            foreach (var nest in nests)
            {
                if (best == null)
                    best = nest;
                else
                    best = LiveNestComparer.GetBetterNest(best, nest);
            }
            return best;

        }

        /// <summary>
        /// Deducts part.quan × multi of part.length.
        /// </summary>
        public static bool Deduct(this IDictionary<double, NestPart> items, NestPart part, int multi = 1)
        {
            return Deduct(items, part.length, part.quan * multi);
        }

        /// <summary>
        /// Lowers the quantity at length in place. An exact quantity removes the entry, a larger
        /// request throws, and an absent length returns false with no change. With 3 of 40,
        /// deducting 1 leaves 2, deducting 3 removes the entry and deducting 4 throws.
        /// </summary>
        public static bool Deduct(this IDictionary<double, NestPart> items, double length, int quan = 1)
        {
            if (items.ContainsKey(length))
            {
                var part = items[length];
                if (part.quan == quan)
                    items.Remove(length);
                else
                {
                    if (part.quan < quan)
                        throw new Exception("Parts can not be deducted less than quan");
                    part.quan -= quan;
                }
                return true;
            }
            return false;
        }

        public static void Increase(this IDictionary<double, NestPart> items, NestPart part, int multi = 1)
        {
            Increase(items, part.length, part.quan * multi);
        }

        /// <summary>
        /// Adds to an existing entry in place, or creates a new entry with this quantity.
        /// </summary>
        public static void Increase(this IDictionary<double, NestPart> items, double length, int quan = 1)
        {
            if (items.ContainsKey(length))
                items[length].quan += quan;
            else
                items.Add(length, new NestPart() { quan = quan, length = length });
        }

        public static void Increase(this IDictionary<double, NestPart> items, IEnumerable<NestPart> parts, int multi = 1)
        {
            foreach (var part in parts)
            {
                Increase(items, part, multi);
            }
        }

        /// <summary>
        /// Keys on col.GetHashCode(), so columns with the same hash code share one entry and their
        /// quantities add up.
        /// </summary>
        public static void Increase(this IDictionary<int, GroupedNestColumn> items, NestColumn col, int quan)
        {
            var key = col.GetHashCode();
            if (items.ContainsKey(key))
                items[key].quan += quan;
            else
                items.Add(key, new GroupedNestColumn(col, quan));
        }

        /// <summary>
        /// Adds gcol.quan under the hash code of gcol.Clone(), passing the clone rather than gcol
        /// itself.
        /// </summary>
        public static void Increase(this IDictionary<int, GroupedNestColumn> items, GroupedNestColumn gcol)
        {
            Increase(items, gcol.Clone(), gcol.quan);
        }

        /// <summary>
        /// Unlike the length-keyed Deduct, asking for at least what is stored removes the entry
        /// instead of throwing; false means the hash code was not present.
        /// </summary>
        public static bool Deduct(this IDictionary<int, GroupedNestColumn> items, NestColumn col, int quan = 1)
        {
            var key = col.GetHashCode();
            if (items.ContainsKey(key))
            {
                var gc = items[key];
                if (gc.quan <= quan)
                    items.Remove(key);
                else
                    gc.quan -= quan;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new dictionary from each part's Clone(), keyed by length.
        /// </summary>
        public static IDictionary<double, NestPart> Clone(this IDictionary<double, NestPart> dict)
        {
            return dict.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
        }

        public static IEnumerable<NestPart> AsSingles(this IEnumerable<NestPart> parts)
        {
            return parts.SelectMany(p => p.AsSingles());
        }

        public static bool ContainsLength(this IEnumerable<NestPart> parts, double length)
        {
            return parts.Where(p => p.length == length).Count() > 0;
        }

        /// <summary>
        /// True only for exactly one entry of that length, whatever its quan: one 40 × 5 entry
        /// gives true, and two entries of 40 give false.
        /// </summary>
        public static bool ContainsOneOfLength(this IEnumerable<NestPart> parts, double length)
        {
            return parts.Where(p => p.length == length).Count() == 1;
        }

        /// <summary>
        /// Deducts col.quan under the hash code of col.Clone().
        /// </summary>
        public static void Deduct(this IDictionary<int, GroupedNestColumn> items, GroupedNestColumn col)
        {
            Deduct(items, col.Clone(), col.quan);
        }

        /// <summary>
        /// Calls Increase for each item, so quantities merge into any existing entries.
        /// </summary>
        public static void Add(this IDictionary<int, GroupedNestColumn> items, IEnumerable<GroupedNestColumn> add)
        {
            foreach (var it in add)
            {
                Increase(items, it);
            }
        }
    }
}
