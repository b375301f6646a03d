/*
 * Builds indented plain-text summaries of a nest's cutting result: the stock used, then any parts
 * that could not be nested. Stock is grouped by msizeId and grade, each group opens with a
 * type/size/grade heading, and its lines are sub-totals per length and purchase flag. The
 * SandboxNest overload stores the text in the nest's Summary, while the Nest overload returns it
 * and can take results from the caller. Both use the same grouping and layout.
 */
using Cards.Documents;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calteto.Tools;


namespace DorriRio.Jobs
{
    public static class NestEX
	{
		/// <summary>
		/// Summarize the <paramref name="nest" />.
		/// </summary>
		/// <remarks>Similar to <see cref="Summarize(Nest, IEnumerable{NestedStock})"/></remarks>
		public static void Summarize(this SandboxNest nest)
		{
            // A missing nest or result leaves no text to build; an existing nest gets an empty
            // Summary so no older text stays behind.
            if (nest is null || nest.Result is null)
            {
                if (nest is not null) nest.Summary = string.Empty;
                return;

            }

            StringBuilder sb = new();

		    foreach (var g in nest.Result.StockUsed
			    .GroupBy(t => new {t.msizeId, t.grade}).Select(g => g).OrderBy(t => t.Key.msizeId).ToList())
		    {
				var stock = g.FirstOrDefault();

                if (stock != null)
                {
					var line = $"{stock.type} {stock.size} {stock.grade}";
					sb.AppendLine(line);
                }
				
				// Stock not marked Purchase sorts first because false orders before true, and
				// lengths run longest first within each flag; for example, 240 and 480 in stock
				// plus a purchased 480 print as 480, 240, then 480 (Purchase).
				foreach(var ss in g.GroupBy(s => new {s.length, buy = s.Purchase}).OrderBy(g => g.Key.buy).ThenByDescending(g => g.Key.length))
				{
					// Pieces sharing both length and purchase flag collapse into one line, so
					// their quantities are summed.
					var quan = ss.Sum(g => g.quan);
					sb.AppendFormat("\t{0} @ {1}", quan, Length.New(ss.Key.length));
					
					if(ss.Key.buy) sb.Append(" (Purchase)");
					
					sb.AppendLine();
				}
			}

		    if (nest.Result.UnNestedParts.Count > 0)
		    {
				// Un-nested groups are not sorted, so they print in the order their first part
				// appears.
				var groups = nest.Result.UnNestedParts
					.GroupBy(t => new {t.msizeId, t.grade}).Select(g => g).ToList();
				
				sb.AppendLine("Un-Nested Parts:");

				foreach (var cut in groups)
				{
					var stock = cut.FirstOrDefault();
                    if (stock != null)
                    {
						var line = $"\t{stock.type} {stock.size} {stock.grade}";
						sb.AppendLine(line);
                    }
					

					// Parts of equal length but different marks stay on separate lines.
					foreach (var part in cut.GroupBy(p => new {p.length, p.mark}))
					{
						var quan = part.Sum(g => g.quan);
						sb.AppendFormat("\t\t{0} @ {1}", quan, Length.New(part.Key.length));

                        if (!string.IsNullOrWhiteSpace(part.Key.mark))
							sb.AppendFormat(" - {0}", part.Key.mark);


						sb.AppendLine();

					}
				}
		    }

			nest.Summary = sb.ToString();
		}

        /// <summary>
        /// Build a status summary for the list of <paramref name="results" /> from a list of cut-lists.
        /// </summary>
        public static string Summarize(this Nest nest, IEnumerable<NestedStock>? results = null)
		{
			// Caller-supplied results take precedence over the nest's own Results.
			results ??= nest?.Results;

            // With no results the output is empty, even when the nest has un-nested parts.
            if (nest is null || results is null || !results.Any())
			{
				return string.Empty;
			}

			StringBuilder sb = new();


			var sorted = results.GroupBy(t => new { t.msizeId, t.grade }).Select(g => g)
				.OrderBy(g => g.Key.msizeId)
				.ToList();

			foreach (var g in sorted)
			{
				var stock = g.FirstOrDefault();
				if (stock != null)
				{
					var line = $"{stock.type} {stock.size} {stock.grade}";
					sb.AppendLine(line);
				}


				var subsorted = g.GroupBy(s => new { s.length, buy = s.Purchase })
					.OrderBy(g => g.Key.buy)
					.ThenByDescending(g => g.Key.length);

				foreach (var ss in subsorted)
				{
					var quan = ss.Sum(g => g.quan);
					sb.AppendFormat("\t{0} @ {1}", quan, Length.New(ss.Key.length));

					if (ss.Key.buy)
					{
						sb.Append(" (Purchase)");
					}

					sb.AppendLine();
				}
			}

			if (nest.UnNestedParts.Count > 0)
			{
				var groups = nest.UnNestedParts.GroupBy(t => new {t.msizeId, t.grade}).Select(g => g);
				sb.AppendLine("Un-Nested Parts:");

				foreach (var cut in groups)
				{
					var stock = cut.FirstOrDefault();
					if (stock != null)
					{
						var line = $"\t{stock.type} {stock.size} {stock.grade}";
						sb.AppendLine(line);
					}


					foreach (var part in cut.GroupBy(p => new {p.length, p.mark}))
					{
						var quan = part.Sum(g => g.quan);
						sb.AppendFormat("\t\t{0} @ {1}", quan, Length.New(part.Key.length));

						if (!string.IsNullOrWhiteSpace(part.Key.mark))
							sb.AppendFormat(" - {0}", part.Key.mark);


						sb.AppendLine();

					}

				}
			}


			return sb.ToString();
		}
	}
}
