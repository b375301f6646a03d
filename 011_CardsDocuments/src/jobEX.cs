/*
 * Extension methods that query, fill and recalculate jobs and their related documents: extras,
 * prices, schedule-of-values entries, billings, change orders and the takeoff tree of drawings,
 * assemblies and parts. Locator queries collect related documents by jobId, parentId or bid keys.
 * The Recalculate region derives job totals, status, job type, percent complete and billing dates
 * from extras and billings. Takeoff helpers walk the job, extra, drawing, assembly and part levels
 * in both directions, unwrapping view models to their documents first. The price helpers merge bid
 * prices into an extra's own price rows, and RecalcPrice then totals those rows.
 */
using Calteto.Repository;
using DynamicData;
using NodaTime;
using System.Text;
using System.Collections.ObjectModel;
using Calteto.Services;

namespace Cards.Documents
{
	/// <summary>
	/// Stateless helpers; the only static field is the shared empty change-set stream used when an
	/// item has no takeoff children.
	/// </summary>
	public static class jobEX
	{
		public static DocumentSet<job> Jobs(this IJobGroup g, ILocator loc)
		{
			// The id list is read once here, and the query filter closes over that captured list.
			var ids = g.JobIds;

			return g.RefreshQuery<job>(j => j.Id, j => ids.Contains(j.Id), loc);
		}

		public static DocumentSet<jobExtra> Extras(this IJob b, ILocator loc)
		{
			return loc.RefreshQuery<jobExtra>(jex => jex.jobId, jex=> jex.jobId == b.Id);
		}

		public static DocumentSet<jobExtraVM> Extras(this IJobVM j)
		{
			// Same jobId filter as the document overload, but each matching extra is turned into
			// its view model through the locator.
			return j.Locator.VMQuery<jobExtra, jobExtraVM>(jex => jex.jobId, jex => jex.jobId == j.Id, jex => j.Locator.ResolveVM<jobExtraVM>(jex));
		}

		/// <summary>
		/// Builds one text line per value: the customer special number only when it is not empty,
		/// then the name, the address and a label followed by the job number. A null job gives an
		/// empty string.
		/// </summary>
		public static string GetJobInfo(this IJob doc)
		{
			if (doc != null)
			{
				var j = doc;
				var sb = new StringBuilder();

				if (j.CustomerSpecialNumber.NotEmpty())
				{
					sb.AppendLine(j.CustomerSpecialNumber);
				}
				sb.AppendLine(j.name);
				sb.AppendLine(j.address.ToString());
				sb.AppendLine($"PELSALOR# {j.number}");
				return sb.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Copies the bid's identity, people and price onto the job. The job date becomes today's
		/// local date with no time part, and the address is copied only when the bid has one.
		/// </summary>
		public static void FillJobInfo(this IJob j, IBid b)
		{
			j.name = b.name;
			j.customer = b.customer;
			j.Contact = b.Contact;
			j.date = DateTime.Now.Date;
			j.ContractAmount = b.DisplayPrice;
			j.bidId = b.Id;
			j.estimator = b.estimator;

			b.address?.CopyTo(j);
		}

		/// <summary>
		/// Reverse direction of FillJobInfo: the bid takes the job's name, customer, contact,
		/// address and number, records the job Id, and is then linked to the job through
		/// BidJobLink.
		/// </summary>
		public static void FillBidInfo(this bid b, job j)
		{
			b.name = j.name;
			b.customer = j.customer;
			b.Contact = j.Contact;
			b.extraforjobId = j.Id;

			j.address.CopyTo(b);

			b.jobNumber = j.number;

			BidJobLink.LinkBidToJob(b, j.Id, j.number, false);
		}

		public static void ReloadAndRecalc(this IJob j, ILocator loc)
		{
			// View models reload their SOV rows before recalculating, so the calculation reads
			// current rows.
			if (j is IJobVM vm)
				vm.RefreshSOVs();

			CalculationLogic.Recalculate(j, loc);
		}


		/// <summary>
		/// Recursive flattening to parts: an extra expands through its drawings, a drawing through
		/// its assemblies, and an assembly to its own parts. Superseded drawings and assemblies,
		/// and any other item type, contribute nothing.
		/// </summary>
		public static IEnumerable<part> Parts(this IJobItem ji, ILocator loc)
		{
			if (ji is jobExtra je)
			{
				return je.Drawings(loc).Readonly().Current().SelectMany(drw => Parts((IJobItem)drw, loc));
			}
			else if (ji is drawing d && !d.superseded)
			{
				return d.Assemblies(loc).Readonly().Current().SelectMany(asm => ((IAssembly)asm).Parts(loc).Readonly().Current());
			}
			else if (ji is assembly a && !a.superseded)
			{
				return ((IAssembly)a).Parts(loc).Readonly().Current();
			}
			else if (ji is part p)
			{
				// A part is its own only result.
				return [p];
			}
			return Array.Empty<part>();
		}

		public static DocumentSet<IJobItem> TakeoffSet(this IJobItem item, ILocator loc)
		{
			return TakeoffChildren(item, loc).DocumentSet();
		}

		/// <summary>
		/// Takes the children of the item's underlying document and maps each one to a takeoff view
		/// model through CreateTakeoffChild. A null child stream or an exception gives an empty
		/// set, and the exception is sent to the error service.
		/// </summary>
		public static DocumentSet<IJobItem> TakeoffVMs(this IJobItem item, ILocator loc)
		{
			try
			{
				var obs = TakeoffChildren(item.TakeoffDocument(), loc);

				if (obs == null)
					return DocumentSet<IJobItem>.Empty();

				return obs.DocumentSet(child => child.CreateTakeoffChild(loc));
			}
			catch (Exception ex)
			{
				ErrorServiceFactory.Current.SendAsync(ex);
				return DocumentSet<IJobItem>.Empty();
			}
		}

		private static IJobItem TakeoffDocument(this IJobItem item)
		{
			// A view model is replaced by the job item it wraps, so cache lookups by parentId use
			// the document.
			if (item is IDocumentVM vm && vm.Document is IJobItem ji)
				return ji;

			return item;
		}

		private static IJobItem CreateTakeoffChild(this IJobItem child, ILocator loc)
		{
			// The extra's view model comes from the locator, while drawings, assemblies and parts
			// get new view models. Any other type must resolve to an IJobItem view model, or an
			// InvalidOperationException is thrown.
			IJobItem takeoffParent = child switch
			{
				jobExtra je => loc.ResolveVM<jobExtraVM>(je),
				drawing d => new drawingVM(d, loc),
				assembly ass => new assemblyVM(ass, loc),
				part prt => new partVM(prt, loc),
				_ => loc.ResolveVM(child) as IJobItem ?? throw new InvalidOperationException($"No takeoff view model for {child.GetType().Name}.")
			};
			return takeoffParent;
		}

		public static DocumentSet<object> TakeoffVM(this IJobItem item, ILocator loc)
		{
			// The child stream is built before the switch, but only the job case uses it. The
			// extra and part cases call TakeoffVM on the typed value, and any other type throws
			// NotImplementedException.
			var o = item.TakeoffChildren(loc);
			return item switch
			{
				job j => o.Transform(j => (object)j).DocumentSet(),
				jobExtra je => je.TakeoffVM(loc),
				part p => p.TakeoffVM(loc),
				_ => throw new NotImplementedException()
			};
		}

		/// <summary>
		/// Each takeoff level maps to the document type of its children: job to extras, extra to
		/// drawings, drawing to assemblies, assembly to parts. Cases are tried in order, so a type
		/// matching several interfaces takes the first. Parts and unknown types get the shared
		/// empty stream, and so do failures, after the exception is reported.
		/// </summary>
		public static IObservable<IChangeSet<IJobItem, string>> TakeoffChildren(this IJobItem bi, ILocator loc)
		{
			try
			{
				bi = bi.TakeoffDocument();
				return (bi) switch
				{
					IJob r => r.TakeoffChildren<jobExtra>(loc),
					IJobExtra e => e.TakeoffChildren<drawing>(loc),
					IDrawing d => d.TakeoffChildren<assembly>(loc),
					IAssembly a => a.TakeoffChildren<part>(loc),
					IAssemblyPart => emptyset,
					_ => emptyset,
				};
			}
			catch (Exception ex)
			{
				ErrorServiceFactory.Current.SendAsync(ex);
			}
			return emptyset;
		}

		#region Split/Merge Takeoff


		/// <summary>
		/// Deep copy of a takeoff subtree. The item is cloned and its superseded flag cleared, then
		/// every child is cloned recursively and re-parented to the new item's Id. For an assembly
		/// with two parts, the result is the new assembly plus a flat list of two new parts whose
		/// parentId is the new assembly's Id. Grandchildren come right after their own parent in
		/// the list.
		/// </summary>
		public static (IJobItem newItem, IEnumerable<IJobItem> newChildren) CloneNew(this IJobItem item, ILocator loc)
		{
			var lst = new List<IJobItem>();

			var newitem = DocumentCopier.CloneNew(item);

			TakeoffRevision.ClearSuperseded(newitem);

			foreach (var child in TakeoffChildren(item, loc).DocumentSet())
			{
				var (newChild, newChildren) = child.CloneNew(loc);
				newChild.parentId = newitem.Id;
				lst.Add(newChild);
				lst.AddRange(newChildren);
			}

			return (newitem, lst);
		}

		/// <summary>
		/// Pushes a non-AUTO status down to every descendant. Each child gets the same non-AUTO
		/// status, so the recursion goes all the way to the leaves. An AUTO item changes nothing
		/// below it.
		/// </summary>
		public static void UpdateChildrenStatus(this IJobItem sov, ILocator loc)
		{
			if (sov.takeoffStatus == TakeoffStatus.AUTO)
				return;

			var childs =
				sov.TakeoffSet(loc);
			foreach (var child in childs)
			{
				child.takeoffStatus = sov.takeoffStatus;
				child.UpdateChildrenStatus(loc);
			}
		}

		/// <summary>
		/// Walks upward from a non-AUTO item. Each parent first recurses on its own parent and is
		/// then set to AUTO. Because the recursion stops at the first parent whose status is
		/// already AUTO, ancestors above that one keep their status.
		/// </summary>
		public static void ResetParentStatus(this IJobItem sov, ILocator loc)
		{
			if (sov.takeoffStatus == TakeoffStatus.AUTO)
				return;

			if (sov.Parent(loc) is IJobItem p)
			{
				p.ResetParentStatus(loc);
				p.takeoffStatus = TakeoffStatus.AUTO;
			}
		}

		#endregion

		/// <summary>
		/// Children are items of type T in the parent document's cache whose parentId equals the
		/// parent's Id, exposed as a change set of IJobItem. The result is null when the item is
		/// null or the lookup throws, so callers must handle null.
		/// </summary>
		public static IObservable<IChangeSet<IJobItem, string>> TakeoffChildren<T>(this IJobItem p, ILocator loc) where T : TDocument, IJobItem
		{
			try
			{
				p = p.TakeoffDocument();
				var pp = (IDocument)p;
				return pp?.GetCache<T>(loc).CacheObservableSet<T, IJobItem>(a => a.parentId == pp.Id);
			}
			catch (Exception ex)
			{
				ErrorServiceFactory.Current.SendAsync(ex);
			}
			return null;
		}


		#region Extra Prices


		/// <summary>
		/// This returns bidPrice documents from the store, matched by the extra's BidId or by a
		/// price number equal to BidNo. The Prices property used below holds the extra's own
		/// jobExtraPrice rows.
		/// </summary>
		public static DocumentSet<bidPrice> Prices(this IJobExtra b, ILocator loc)
		{
			return b.RefreshQuery<bidPrice>(d => d.bidId, d => d.bidId == b.BidId || d.number == b.BidNo, loc);
		}

		public static void UpdatePrices(this IJobExtra b, ILocator loc)
		{
			var current = b.CacheQuery<bidPrice>(d => d.bidId == b.BidId || d.number == b.BidNo, loc).ToList();

			b.UpdatePrices(current);
		}

		/// <summary>
		/// Merges bid prices into the extra's rows. A row with a matching bidPriceId is updated in
		/// place and taken off the leftover list, and an unmatched bid price adds a new row. If two
		/// rows share a bidPriceId, only the first is matched, so the other is handled as a
		/// leftover.
		/// </summary>
		public static void UpdatePrices(this IJobExtra b, IEnumerable<bidPrice> bprices)
		{
			var current = b.Prices.ToList();

			foreach (var item in bprices)
			{
				var jp = current.FirstOrDefault(p => p.bidPriceId == item.Id);
				if (jp != null)
				{
					var jprice = jp;
					item.UpdateExtraPrice(jprice);
					current.Remove(jprice);
				}
				else
				{
					var jprice = item.AsExtraPrice();
					b.Prices.Add(jprice);
				}
			}

			// Leftover rows with no price type are removed. A NOTACCEPTED leftover is first marked
			// old and removed on the next update that also leaves it over. Other typed leftovers
			// stay and are marked old.
			foreach (var jp in current)
			{
				if (!jp.PriceType.HasValue)
					b.Prices.SafeRemove(jp);
				else if (jp.PriceType == ExtraPriceType.NOTACCEPTED && jp.IsOld)
				{
					b.Prices.SafeRemove(jp);
				}
				else
					jp.IsOld = true;
			}
		}

		/// <summary>
		/// Builds a replacement row list for ReplacePrices. Accepted rows are kept, and their bid
		/// price ids seed the set. A new bid price whose id is already in the set refreshes that
		/// row, and any other new bid price, including one with an empty id, is appended as
		/// NOTACCEPTED. Example: accepted rows tied to A, new prices A and B give refreshed A plus
		/// a new NOTACCEPTED B.
		/// </summary>
		public static List<jobExtraPrice> BidChangePrices(
			this IEnumerable<jobExtraPrice> current,
			IEnumerable<IBidPrice> newBidPrices,
			Func<jobExtraPrice, bool> isAccepted = null)
		{
			isAccepted ??= p => p.IsAccepted;
			var result = current.Where(isAccepted).ToList();

			var usedBidPriceIdsWithDocuments = new HashSet<string>(
				result.Select(p => p.bidPriceId).Where(id => !string.IsNullOrEmpty(id)),
				StringComparer.Ordinal);

			foreach (var bp in newBidPrices)
			{
				// HashSet.Add returns false when the id was already present, which selects the
				// refresh branch. A first-seen id is added to the set here before the row is
				// appended.
				if (!string.IsNullOrEmpty(bp.Id) && !usedBidPriceIdsWithDocuments.Add(bp.Id))
				{
					var i = result.FindIndex(r => string.Equals(r.bidPriceId, bp.Id, StringComparison.Ordinal));
					if (i >= 0)
						result[i] = result[i].RefreshedFrom(bp);
				}
				else
				{
					var jprice = bp.AsExtraPrice();
					jprice.PriceType = ExtraPriceType.NOTACCEPTED;
					result.Add(jprice);
				}
			}

			return result;
		}

		public static jobExtraPrice RefreshedFrom(this jobExtraPrice row, IBidPrice bp)
		{
			// Returns a new object, not the same row. Id, job type, price type and the old flag
			// are carried over and the remaining fields come from the bid price. ReplacePrices
			// therefore sees a refreshed row as new and swaps it in.
			var n = new jobExtraPrice
			{
				Id = row.Id,
				JobType = row.JobType,
				PriceType = row.PriceType,
				IsOld = row.IsOld
			};
			bp.UpdateExtraPrice(n);
			return n;
		}

		/// <summary>
		/// Makes the extra's price list hold exactly the given rows, comparing by reference. Rows
		/// not in the list are removed and missing ones are added, so equal-looking copies still
		/// count as different rows.
		/// </summary>
		public static void ReplacePrices(this IJobExtra ex, IReadOnlyList<jobExtraPrice> rows)
		{
			foreach (var row in ex.Prices.ToList())
			{
				if (!rows.Any(r => ReferenceEquals(r, row)))
					ex.Prices.SafeRemove(row);
			}

			foreach (var row in rows)
			{
				if (!ex.Prices.Any(p => ReferenceEquals(p, row)))
					ex.Prices.Add(row);
			}
		}

		static bool ArePricesEqual(bidPrice bp, jobExtraPrice jp)
		{
			return bp.grandtotal == jp.price;
		}

		/// <summary>
		/// Use the new UpdatePrices logic instead of this.  WFP3-79
		/// </summary>
		/// <param name="b"></param>
		/// <param name="loc"></param>
		public static void OldUpdatePrices(this IJobExtra b, ILocator loc)
		{
			// A bid price matching more than one existing row is skipped entirely. With one match,
			// the row is updated in place only when the price is unchanged or the row has no price
			// type. Otherwise a fresh row is added and the old one goes through the leftover rules
			// below.
			var current = b.Prices.ToList();

			foreach (var item in b.CacheQuery<bidPrice>(d => d.bidId == b.BidId || d.number == b.BidNo, loc).ToList())
			{
				var prices = current.Where(p => p.bidPriceId == item.Id);
				var count = prices.Count();
				if (count <= 1)
				{
					if (count == 1)
					{
						var jp = prices.First();
						if (jp != null)
						{
							if (jp.price == item.price || !jp.PriceType.HasValue)
							{
								var jprice = jp;
								item.UpdateExtraPrice(jprice);
								current.Remove(jprice);
							}
							else
							{
								var jprice = item.AsExtraPrice();
								b.Prices.Add(jprice);
							}
						}
					}
					else
					{
						var jprice = item.AsExtraPrice();
						b.Prices.Add(jprice);
					}
				}
			}

			foreach (var jp in current)
			{
				if (!jp.PriceType.HasValue)
					b.Prices.SafeRemove(jp);
				else if (jp.PriceType == ExtraPriceType.NOTACCEPTED && jp.IsOld)
				{
					b.Prices.SafeRemove(jp);
				}
				else
					jp.IsOld = true;
			}
		}

		public static void RecalcPercentComplete(this IJobExtra ex, ILocator loc)
		{
			// Fills the percent only while it is still zero, taking it from the extra's SOV entry.
			// ExtraPercentComplete gives zero when the price is zero or no SOV exists.
			if (ex.PercentComplete == 0.0m)
			{
				var sov = ex.SOV(loc);
				ex.PercentComplete = ex.ExtraPercentComplete(sov);
			}
		}

		/// <summary>
		/// Update the SOV based on the price
		/// </summary>
		public static void UpdateSOV(this IJobExtra ex, IBidPrice bp, ILocator loc, bool credit = false)
		{
			ex.SOV(loc).RefreshSOV(bp, credit, loc);
		}

		public static void UpdateSOV(this IJobExtra ex, IBidPrice bp, IRepository loc, bool credit = false)
		{
			ex.SOV(loc).RefreshSOV(bp, credit, loc);
		}

		public static void UpdateScope(this IJobExtra ex, IBidPrice bp, ILocator loc)
		{
			var sov = ex.SOV(loc);
			sov.Scope = bp.Scope;
			sov.Exclusions = bp.Exclusions;
		}

		/// <summary>
		/// Uses the bid price query, not the extra's own rows, and keeps only prices flagged as
		/// accepted.
		/// </summary>
		public static IEnumerable<bidPrice> SOVPrices(this IJobExtra ex, ILocator loc)
		{
			return
				ex.Prices(loc)
				.Where(pr => pr.PriceAccepted);
		}

		/// <summary>
		/// Totals the extra's rows by price type through PriceTypeAmount. Example: an ACCEPTED row
		/// of 1000 and a CREDIT row of 200 give 800. A row with no calculation adds 0 to the FOB
		/// total, and an empty list resets both totals to 0.
		/// </summary>
		public static void RecalcPrice(this IJobExtra ex)
		{
			var lst = ex.Prices;
			if (lst.Any())
			{
				var total = 0.0m;
				var fobTotal = 0.0m;
				foreach (var bp in lst)
				{
					total += bp.PriceType.PriceTypeAmount(bp.DisplayPrice);

					var fobPriceType = bp.Calculation?.Fob.FobTotal ?? 0.0m;

					fobTotal += bp.PriceType.PriceTypeAmount(fobPriceType);
				}
				ex.Price = total;
				ex.FobPrice = fobTotal;
			}
			else
			{
				ex.Price = 0.0m;
				ex.FobPrice = 0.0m;
			}
		}

		/// <summary>
		/// ACCEPTED counts the amount as given, and CREDIT always counts negative whatever the
		/// stored sign, so 200 and -200 both give -200. Any other type, or none, counts as 0.
		/// </summary>
		public static decimal PriceTypeAmount(this ExtraPriceType? type, decimal amount)
		{
			if (type.HasValue)
			{
				return type.Value switch
				{
					ExtraPriceType.ACCEPTED => amount,
					ExtraPriceType.CREDIT => -Math.Abs(amount),
					_ => 0.0m,
				};
			}
			return 0.0m;
		}

		/// <summary>
		/// means to keep the status accepted for the extra, and calculated based on prices and their status
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="loc"></param>
		public static void SyncAcceptedFromPrices(this IJobExtra ex, ILocator loc)
		{
			var shouldBeAccepted = ex.Prices.Any(p => p.IsAccepted);
			if (ex.Accepted == shouldBeAccepted)
				return;

			ex.Accepted = shouldBeAccepted;
			ex.OnAcceptedChanged(loc);
		}

		public static void RefreshJobType(this IJobExtra ex)
		{
			var prices = ex.Prices;

			foreach (var price in prices)
			{
				price.EnsureJobType();
			}
			ex.RefreshJobType(prices);
		}

		/// <summary>
		/// No rows gives an empty job type, and exactly one row gives that row's type whether or
		/// not it is accepted. Otherwise the non-blank types of accepted rows are de-duplicated.
		/// Any containing "fob" or "inst", ignoring case, are replaced by a single combined label
		/// at the end. Example: "FOB", "Install Only", "Misc" gives "Misc, FOB \ Install".
		/// </summary>
		public static void RefreshJobType(this IJobExtra ex, IEnumerable<jobExtraPrice> prices)
		{
			if (prices == null || !prices.Any())
			{
				ex.JobType = String.Empty;
				return;
			}
			else if (prices.Count() == 1)
			{
				ex.JobType = prices.First().JobType;
				return;
			}

			var accepted = prices.Where(e => e.IsAccepted)
				.Select(e => e.JobType)
				.Where(t => !string.IsNullOrWhiteSpace(t));

			if (accepted.Any())
			{
				var all = accepted.Distinct();
				var fob = all.Any(d => d.ContainsEX("fob", StringComparison.InvariantCultureIgnoreCase));
				var inst = all.Any(d => d.ContainsEX("inst", StringComparison.InvariantCultureIgnoreCase));

				if (fob)
					all = all.Where(d => !d.ContainsEX("fob", StringComparison.InvariantCultureIgnoreCase));
				if (inst)
					all = all.Where(d => !d.ContainsEX("inst", StringComparison.InvariantCultureIgnoreCase));

				if (fob && inst)
					all = all.Append("FOB \\ Install");
				else if (fob)
					all = all.Append("FOB");
				else if (inst)
					all = all.Append("Install");

				var s = string.Join(", ", all);
				ex.JobType = s;
			}
			else
				ex.JobType = String.Empty;
		}

		/// <summary>
		/// Joins each distinct extra status once, in first-seen order, separated by commas. No
		/// extras gives an empty string.
		/// </summary>
		public static string CombinedStatus(this IJob j, IEnumerable<jobExtra> extras)
		{
			if (extras.Any())
			{
				var all = extras.Select(e => e.Status).Distinct();
				return string.Join(", ", all);
			}
			return string.Empty;
		}


		#endregion

		#region Recalculate

		/// <summary>
		/// Order matters here. The contract amount, counting accepted extras only, and the billed
		/// total are set first, because the percent-complete, billing-percent and completion-date
		/// steps read them. Extras with changed status or percent update their SOV before the job
		/// percent is taken, and the SOV difference is computed last from the final contract
		/// amount.
		/// </summary>
		public static void RecalcJobSummaries(this IJob j, IEnumerable<jobExtra> Extras, IEnumerable<jobBilling> Billings, IEnumerable<jobSOV> sovs, ILocator loc)
		{
			// The inputs are materialized once, so every step reads and changes the same objects.
			var extras = Extras.ToList();
			var Billings1 = Billings.ToList();

			j.ContractAmount = extras.Where(e => e.Accepted).Sum(e => e.Price);
			j.TotalAmountBilled = Billings1.Sum(b => b.Amount);

			//scan through extras, updating the sov as needed
			foreach (var extra in extras)
			{
				if (extra.NewStatus)
				{
					extra.UpdatePercentageComplete(loc);
				}
				else if (extra.NewPercentageComplete)
				{
					extra.PushPercentageCompleteDown(loc);
				}
			}
			j.RefreshPercentComplete(extras);
			RefreshBillingPercents(j.ContractAmount, Billings1);
			j.RefreshDateComplete(Billings1);
			j.RefreshExtraNames(extras);
			j.RefreshStatus(extras);
			j.RefreshJobType(extras);

			j.RefreshSOVAmount(sovs, extras);
		}

		/// <summary>
		/// Same billing-side recalculation as RecalcJobSummaries, without the per-extra SOV
		/// updates, status refresh or SOV amounts.
		/// </summary>
		public static void RecalcBillingInfo(this IJob j, IEnumerable<jobExtra> Extras, IEnumerable<jobBilling> Billings)
		{
			var extras = Extras.ToList();
			var Billings1 = Billings.ToList();

			j.ContractAmount = extras.Where(e => e.Accepted).Sum(e => e.Price);
			j.TotalAmountBilled = Billings1.Sum(b => b.Amount);

			j.RefreshPercentComplete(extras);
			RefreshBillingPercents(j.ContractAmount, Billings1);
			j.RefreshDateComplete(Billings1);
			j.RefreshExtraNames(extras);
			j.RefreshJobType(extras);
		}

		public static void RefreshJobType(this IJob j, ILocator loc)
		{
			using var extras = j.Extras(loc);

			j.RefreshJobType(extras);
		}

		/// <summary>
		/// Follows the same rule as the price-level RefreshJobType but uses accepted extras. Blank
		/// job types are not filtered out, so they join the output string.
		/// </summary>
		public static void RefreshJobType(this IJob j, IEnumerable<jobExtra> extras)
		{
			if (extras == null || !extras.Any())
			{
				j.jobType = String.Empty;
				return;
			}
			else if (extras.Count() == 1)
			{
				j.jobType = extras.First().JobType;
				return;
			}

			var accepted = extras.Where(e => e.Accepted).Select(e => e.JobType);
			if (accepted.Any())
			{
				var all = accepted.Distinct();
				var fob = all.Any(d => d.ContainsEX("fob", StringComparison.InvariantCultureIgnoreCase));
				var inst = all.Any(d => d.ContainsEX("inst", StringComparison.InvariantCultureIgnoreCase));

				if (fob)
					all = all.Where(d => !d.ContainsEX("fob", StringComparison.InvariantCultureIgnoreCase));
				if (inst)
					all = all.Where(d => !d.ContainsEX("inst", StringComparison.InvariantCultureIgnoreCase));

				if (fob && inst)
					all = all.Append("FOB \\ Install");
				else if (fob)
					all = all.Append("FOB");
				else if (inst)
					all = all.Append("Install");

				var s = string.Join(", ", all);
				j.jobType = s;
				return;
			}

			j.jobType = string.Empty;
		}

		/// <summary>
		/// The job's SOV amount is the sum of rounded SOV prices. Each extra is then matched to its
		/// SOV entry by sovId, and an extra with no match is left unchanged.
		/// </summary>
		private static void RefreshSOVAmount(this IJob j, IEnumerable<jobSOV> sovs, IEnumerable<jobExtra> extras)
		{
			j.SOVAmount = sovs.Sum(v => v.RoundedPrice());
			j.SOVDifference = j.ContractAmount - j.SOVAmount;

			foreach (var ex in extras)
			{
				(ex as IJobExtra).RefreshSOVAmount(sovs.FirstOrDefault(s => s.Id == ex.sovId));
			}
		}

		public static async Task UpdateEstimators(this IJob j, IJobFunctionService funcs, ILocator loc)
		{
			// Extras are updated one at a time, each awaiting its bid load, and the set is
			// disposed after the loop.
			using var extras = j.Extras(loc);
			foreach (var e in extras)
			{
				await e.UpdateEstimator(funcs);
			}
		}

		static async Task UpdateEstimator(this IJobExtra e, IJobFunctionService funcs)
		{
			var b = await funcs.LoadBid(e);
			if (b != null)
				e.estimator = b.estimator;
		}

		/// <summary>
		/// JobPrices is a comma-separated list of extra numbers, compared after uppercasing and
		/// trimming, so "a1, A2" matches extras A1 and A2. The matched prices are summed into the
		/// change order's difference. Each matched extra without a customer order number takes this
		/// change order's number. A null change order list changes nothing, and with no extras only
		/// ChangeOrderAmount is set.
		/// </summary>
		public static void RefreshChangeOrderAmount(this IJob j, IEnumerable<jobChangeOrder> cos, IEnumerable<jobExtra> extras)
		{
			if (cos == null)
				return;

			j.ChangeOrderAmount = cos.Sum(v => MathExt.RoundTo(v.Price, 2));

			if (extras != null && extras.Any())
			{
				foreach (var co in cos)
				{
					if (co.JobPrices.NotEmpty())
					{
						var total = 0.0m;
						foreach (var ex in co.JobPrices.ToUpper().Split(','))
						{
							var c = extras.FirstOrDefault(e => e.Number.ToUpper() == ex.Trim());
							if (c != null)
							{
								total += c.Price;
								if (c.CustomerOrderNumber.IsEmpty())
									c.CustomerOrderNumber = co.CONumber;
							}
						}
						co.JobPricesDifference = co.Price - total;
					}
				}
			}

		}

		/// <summary>
		/// An unassigned change order gets the job's extras not claimed by any assigned change
		/// order. Otherwise the JobPrices list is parsed as in RefreshChangeOrderAmount.
		/// </summary>
		public static DocumentSet<jobExtra> MatchingPrices(this IJobChangeOrder co, ILocator loc)
		{
			if (co.IsUnassigned)
				return co.Job(loc).UnassignedPrices(loc);

			var exs = co.JobPrices.ToUpper().Split(',').Select(c => c.Trim());
			return loc.RefreshQuery<jobExtra>(e => e.CustomerOrderNumber, e => e.jobId == co.jobId && exs.Contains(e.Number.ToUpper()));
		}

		public static DocumentSet<jobExtra> UnassignedPrices(this IJob j, ILocator loc)
		{
			using var cos = j.ChangeOrders(loc);
			var matched = cos.Where(co => !co.IsUnassigned).SelectMany(co => co.MatchingPrices(loc).Readonly());

			using var extras = j.Extras(loc);

			// The ObservableCollection constructor runs the Except before the using blocks dispose
			// the change order and extra sets. The returned set is filled once, at call time.
			var res = new DocumentSet<jobExtra>(new ObservableCollection<jobExtra>(
				extras.Except(matched)));

			return res;
		}

		public static job Job(this IJobChangeOrder co, ILocator loc)
		{
			return loc.CacheItem<job>(co.jobId);
		}
		#endregion

		#region Job Percent Complete

		/// <summary>
		/// Does nothing unless both the extra and its SOV exist. The difference is written to the
		/// SOV too.
		/// </summary>
		private static void RefreshSOVAmount(this IJobExtra ex, jobSOV sov)
		{
			if (ex == null || sov == null)
				return;

			ex.SOVAmount = sov?.grandtotal ?? 0.0m;
			ex.SOVDifference = ex.Price - ex.SOVAmount;
			sov.SOVDifference = ex.SOVDifference;
		}

		private static void RefreshPercentComplete(this IJob j, IEnumerable<jobExtra> extras)
		{
			// Completed, canceled and no-cost extras are forced to 100% before the job percent is
			// taken.
			foreach (var e in extras.Where(e => e.Status
				is JobStatus.COMPLETED
				or JobStatus.CANCELED
				or JobStatus.NOCOST))
			{
				e.PercentComplete = 1.0m;
			}
			j.PercentComplete = j.JobPercentComplete(extras);
		}

		public static void RefreshPercentComplete(this IJob j, IRepository loc)
		{
			j.RefreshPercentComplete(loc.Locator);
		}

		public static void RefreshPercentComplete(this IJob j, ILocator loc)
		{
			using var extras = j.Extras(loc);

			j.RefreshPercentComplete(extras);
		}

		public static void RefreshExtraNames(this IJob j, ILocator loc)
		{
			using var extras = j.Extras(loc);

			j.RefreshExtraNames(extras);
		}

		/// <summary>
		/// Price-weighted average over accepted extras, rounded to 2 places. Example: 1000 at 0.5
		/// and 3000 at 0.25 give 500 + 750 = 1250, and 1250 / 4000 = 0.3125, which rounds to 0.31.
		/// A zero contract amount returns 0 and avoids dividing by zero.
		/// </summary>
		private static decimal JobPercentComplete(this IJob j, IEnumerable<jobExtra> extras)
		{
			if (j.ContractAmount == 0.0m)
				return 0.0m;

			return (
					extras
					.Where(e => e.Accepted)
					.Select(e =>
						(e.Price * e.PercentComplete).RoundTo(2))
					.Sum()
					/ j.ContractAmount
				)
				.RoundTo(2);
		}
		private static decimal ExtraPercentComplete(this IJobExtra j, jobSOV sov)
		{
			if (j.Price == 0.0m || sov == null)
				return 0.0m;

			return sov.PercentComplete;
		}
		#endregion

		#region Dates and Amounts

		/// <summary>
		/// Each billing's percent is its amount over the contract price. With no contract price the
		/// percents keep their old values.
		/// </summary>
		private static void RefreshBillingPercents(decimal contractprice, IEnumerable<jobBilling> _billings)
		{
			if (_billings.Any() && contractprice != 0.0m)
			{
				foreach (var b in _billings)
				{
					b.Percent = b.Amount / contractprice;
				}
			}
		}

		public static job Job(this IJobExtra ex, ILocator loc)
		{
			if (ex == null)
				return null;

			return loc.GetDocument<job>(ex.jobId);
		}

		public static job Job(this IJobBilling ex, ILocator loc)
		{
			if (ex == null)
				return null;

			return loc.GetDocument<job>(ex.jobId);
		}


		#endregion

		#region Status

		public static void RefreshStatusPercent(this IJob j, ILocator loc)
		{
			using var extras = j.Extras(loc);

			j.RefreshStatus(extras);
			j.RefreshPercentComplete(extras);
		}

		private static void RefreshStatus(this IJob j, IEnumerable<jobExtra> extras)
		{
			// Accepted extras' effective statuses are combined with bitwise OR. If no extra is
			// accepted the status becomes null, and with no extras at all it is left unchanged.
			if (extras.Any())
			{
				var s = extras
					.Where(e => e.Accepted)
					.Select(e => e.EffectiveStatus())
					.Distinct();

				JobStatus? t = default;

				foreach (var i in s)
				{
					if (t.HasValue)
						t = t.Value | i;
					else
						t = i;
				}
				j.Status = t;
			}
		}
		private static void RefreshExtraNames(this IJob j, IEnumerable<jobExtra> extras)
		{
			// Extras are sorted with NumericComparer, and the first and last numbers form a range.
			// For example, first "1" and last "10" give "1 - 10", and a single distinct number
			// stands alone.
			var ns = new NumericComparer();

			var nums = extras.OrderBy(e => e.Number, ns).Select(e => e.Number);

			if (!nums.Any())
			{
				j.ExtraNames = string.Empty;
				return;
			}

			var first = nums.FirstOrDefault();
			var last = nums.LastOrDefault();

			if (first == last)
				j.ExtraNames = first;
			else
				j.ExtraNames = first + " - " + last;
		}

		private static void RefreshDateComplete(this IJob j, IEnumerable<jobBilling> billings)
		{
			// Amounts are compared at 2 decimals, so 5000 against 4999.996 counts as fully billed.
			// Fully billed clears LastBilled and records the latest billing date as the completion
			// date. Otherwise the completion date is cleared and LastBilled takes the latest date.
			if (j.ContractAmount.RoundTo(2) != 0.0m && j.ContractAmount.RoundTo(2) == j.TotalAmountBilled.RoundTo(2))
			{
				j.LastBilled = default;
				var bill = billings.OrderByDescending(b => b.DateBilled).FirstOrDefault();
				if (bill != null)
					j.DateBilledComlete = bill.DateBilled;
			}
			else
			{
				j.DateBilledComlete = default;
				var bill = billings.OrderByDescending(b => b.DateBilled).FirstOrDefault();
				if (bill != null)
					j.LastBilled = bill.DateBilled;
			}
		}

		/// <summary>
		/// Counts every extra created on or before the date, regardless of acceptance.
		/// </summary>
		public static decimal ContractAmountOn(this IEnumerable<jobExtra> extras, DateTime date)
		{
			return extras.Where(e => e.DateCreated <= date).Sum(e => e.Price);
		}

		public static decimal AmountBilledOn(this IEnumerable<jobBilling> billings, DateTime date)
		{
			return billings.Where(e => e.DateBilled <= date).Sum(e => e.Amount);
		}
		/// <summary>
		/// Prefers the history value on or before the date, then the one after it, and falls back
		/// to the current percent. A zero history value counts as no entry.
		/// </summary>
		public static decimal PercentCompleteOn(this IJob j, DateTime date)
		{
			var prev = j.PercentCompleteHistory.Previous(date);
			if (prev > 0.0m)
				return prev;
			var next = j.PercentCompleteHistory.Next(date);
			if (next > 0.0m)
				return next;

			return j.PercentComplete;
		}

		/// <summary>
		/// No-cost and canceled extras count as completed for the job status, and an extra with no
		/// status counts as partial.
		/// </summary>
		internal static JobStatus EffectiveStatus(this jobExtra j)
		{
			if (j.Status.HasValue)
			{
				return j.Status.Value switch
				{
					JobStatus.NOCOST or JobStatus.CANCELED => JobStatus.COMPLETED,
					_ => j.Status.Value
				};
			}
			return JobStatus.PARTIAL;
		}
		#endregion

		public static DocumentSet<jobBilling> Billings(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<jobBilling>(d => d.jobId, d => d.jobId == b.Id, loc);
		}

		public static DocumentSet<jobBillingVM> Billings(this IJobVM j)
		{
			return j.Locator.VMQuery<jobBilling, jobBillingVM>(d => d.jobId, d => d.jobId == j.Id, d => j.Locator.ResolveVM<jobBillingVM>(d));
		}

		public static DocumentSet<jobChangeOrder> ChangeOrders(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<jobChangeOrder>(d => d.jobId, d => d.jobId == b.Id, loc);
		}

		public static decimal BasePrice(this IJob j, ILocator loc)
		{
			var b = j.GetBasePrice(loc);

			return b?.Price ?? 0.0m;
		}

		public static jobExtraVM GetBasePrice(this jobVM j)
		{
			var p = j.doc.GetBasePrice(j.Locator);

			if (p == null)
				return null;

			return j.Locator.ResolveVM<jobExtraVM>(p);	
		}

		public static jobExtra GetBasePrice(this IJob j, ILocator loc)
		{
			using var extras = j.Extras(loc);

			// The base price is the extra whose number is exactly "BASE", compared
			// case-sensitively.
			return extras.FirstOrDefault(e => e.Number == "BASE");
		}

		public static DocumentSet<drawing> Drawings(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<drawing>(d => d.jobId, d => d.jobId == b.Id, loc);
		}

		public static IEnumerable<assembly> Assemblies(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<assembly>(d => d.jobId, d => d.jobId == b.Id, loc);
		}

		public static business Customer(this IJobVM j)
		{
			return Customer((IJob)j, j.Locator);
		}

		public static business Customer(this IJob j, ILocator loc)
		{
			return loc.GetDocument<business>(j?.customer?.Id);
		}
		public static void UpdateCustomer(this IJobVM Job)
		{
			Job.UpdateCustomer(Job.Locator);
		}
		/// <summary>
		/// Replaces the job's customer with the stored business document when one is found, and
		/// leaves it as it is otherwise.
		/// </summary>
		public static void UpdateCustomer(this IJob Job, ILocator loc)
		{
			if (Job != null)
			{
				var j = Job;
				var c = j.Customer(loc);
				if (c != null)
					j.customer = c;
			}
		}

		public static IEnumerable<contact> CustomerContacts(this IJob j, ILocator loc)
		{
			// Without a customer the result is an empty collection, never null.
			return j.Customer(loc)?.Contacts ?? new ObservableDocumentCollection<contact>();
		}

		public static IEnumerable<part> Parts(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<part>(d => d.jobId, d => d.jobId == b.Id, loc);

		}
		public static IEnumerable<partdef> Partdefs(this IJob b, ILocator loc)
		{
			return b.RefreshQuery<partdef>(d => d.jobId, d => d.jobId == b.Id, loc);
		}

		public static string GetMark(this IJobItem item)
		{
			// View-model types are listed beside their document types so both give the same mark.
			// The first matching case wins, and unknown types fall back to the Id.
			string s = item switch
			{
				job j => j.number,
				jobVM j => j.number,
				jobExtra j => j.Number,
				jobExtraVM j => j.Number,
				drawing d => d.number,
				drawingVM d => d.number,
				assembly a => a.mark,
				assemblyVM a => a.mark,
				part p => p.mark,
				partVM p => p.mark,
				partdef p => p.mark,
				sovGroup sg => sg.mark,
				sovPrice p => p.number,
				_ => item.Id,
			};
			return s;

		}

		/// <summary>
		/// One shared stream from an empty cache keyed by Id, returned wherever a takeoff item has
		/// no child level.
		/// </summary>
		static IObservable<IChangeSet<IJobItem, string>> emptyset = new SourceCache<IJobItem, string>(bi => bi.Id).Connect();

	}
}
