/*
 * Keeps a bid's list of job links, each a job id and number with an optional price id and number,
 * and answers which bids belong to which job and price. Adding goes through CreateLink, which
 * splits a composite job number such as "24-123 X2" into job and price. SameLink, or a search for
 * a job-only row of the same job, then decides whether to append a new row or fold the price into
 * an existing one; each successful change ends in Notify. Ids are compared whether bare or
 * carrying a "type~" prefix, and job numbers are parsed as two digits, an optional dash, three
 * digits and an optional BASE or Xn suffix. The backfill planners only return a plan for
 * altnumber, jobNumber and jobPriceNumber and write no fields, while the IQueryable helpers only
 * build filters for a query provider.
 */
using Calteto;
using Calteto.Repository;
using Cards.Documents;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cards.Documents;

public static class BidJobLink
{
	/// <summary>
	/// Typed search text shorter than this after trimming makes ListJobPrices and
	/// ListJobLinkChoices return an empty list.
	/// </summary>
	public const int MinimumJobPriceSearchLength = 2;

	public const int MaxJobsPerPriceSearch = 8;

	public const string JobIdIndexPath = "/jobLinks/[]/jobId/?";

	public const string JobNumberIndexPath = "/jobLinks/[]/jobNumber/?";

	/// <summary>
	/// Passed as the type name to BareDocumentId, so "jobExtra~abc" and "abc" count as the same
	/// price id.
	/// </summary>
	public const string JobExtraIdPrefix = "jobExtra";

	/// <summary>
	/// Type name for bid ids in the same prefix-tolerant comparison.
	/// </summary>
	public const string BidIdPrefix = "bid";

	/// <summary>
	/// Checks every link first, then the bid's own jobId, Id and jobNumber. Any one match is
	/// enough. Ids compare ordinally and an empty jobId or jobBidId never matches, so blank
	/// arguments cannot tie every bid.
	/// </summary>
	public static bool IsListedOnJob(IBid bid, string jobNumber, string jobId, string jobBidId,
		StringComparison comparison = StringComparison.OrdinalIgnoreCase)
	{
		if (bid == null)
		{
			return false;
		}

		if (bid.jobLinks != null)
		{
			foreach (var link in bid.jobLinks)
			{
				if (link == null)
				{
					continue;
				}

				// Without the empty check, a link with an empty jobId would match an empty
				// argument.
				if (!string.IsNullOrEmpty(jobId) && string.Equals(link.jobId, jobId, StringComparison.Ordinal))
				{
					return true;
				}

				if (JobNumberEquals(link.jobNumber, jobNumber, comparison))
				{
					return true;
				}
			}
		}

		if (!string.IsNullOrEmpty(jobId) && string.Equals(bid.jobId, jobId, StringComparison.Ordinal))
		{
			return true;
		}

		if (!string.IsNullOrEmpty(jobBidId) && string.Equals(bid.Id, jobBidId, StringComparison.Ordinal))
		{
			return true;
		}

		// The last test is a substring test, looser than the link test. A bid.jobNumber of "24-123
		// X2" ties to the job "24-123".
		return JobNumberTiesBid(bid.jobNumber, jobNumber, comparison);
	}

	/// <summary>Job number on the bid itself. A J prefixed bid like JP81-1474 counts. IsListedOnJob already covers an exact match.</summary>
	public static bool JobNumberTiesBid(string bidJobNumber, string jobNumber,
		StringComparison comparison = StringComparison.OrdinalIgnoreCase)
	{
		// Contains("") is always true, so a blank jobNumber is rejected here; otherwise it would
		// tie every bid.
		if (string.IsNullOrWhiteSpace(bidJobNumber) || string.IsNullOrWhiteSpace(jobNumber))
		{
			return false;
		}

		// Being a substring test, the job "24-12" also ties a bid numbered "24-123".
		return bidJobNumber.Contains(jobNumber.Trim(), comparison);
	}

	/// <summary>
	/// Null query values become empty strings, and an empty string turns its clause off. Link
	/// numbers must equal the job number, the bid's own jobNumber only has to contain it, and
	/// BidNumbers match by exact membership.
	/// </summary>
	public static IQueryable<bid> WhereLinkedToJob(IQueryable<bid> bids, JobBidQueryParameters qp)
	{
		var jobId = qp.JobId ?? string.Empty;
		var jobNumber = qp.JobNumber ?? string.Empty;
		var numbers = qp.BidNumbers ?? new List<string>();

		return bids.Where(t =>
			t.jobLinks != null &&
			t.jobLinks.Any(link =>
				(jobId != "" && link.jobId == jobId) ||
				(jobNumber != "" && link.jobNumber == jobNumber)) ||
			jobId != "" && t.jobId == jobId ||
			jobNumber != "" && t.jobNumber != null && t.jobNumber.Contains(jobNumber, StringComparison.OrdinalIgnoreCase) ||
			numbers.Contains(t.number));
	}

	/// <summary>Glue for job and price. With a price the same pair only adds once.</summary>
	public static void LinkBidToJob(IBid bid, string jobId, string jobNumber, bool makePrimary = false)
	{
		// No price is passed, but CreateLink can still split a composite jobNumber such as "24-123
		// BASE" into a priced link.
		Add(bid, jobId, jobNumber, null, null, makePrimary);
	}

	public static void TieBidToJobPrice(IBid bid, string jobId, string jobNumber, string jobPriceId,
		string? jobPriceNumber, bool makePrimary = false)
	{
		Add(bid, jobId, jobNumber, jobPriceId, jobPriceNumber, makePrimary);
	}

	/// <summary>
	/// Never makes the link primary, so an existing first link stays first.
	/// </summary>
	public static void ApplyJobPrice(IBid bid, JobPriceChoice choice)
	{
		Add(bid, choice.JobId, choice.JobNumber, choice.JobPriceId, choice.JobPriceNumber);
	}

	// With a price a job only row folds into the same job rather than doubling up.
	public static bool Add(IBid bid, string jobId, string jobNumber, string jobPriceId, string jobPriceNumber,
		bool makePrimary = false)
	{
		// Links creates the collection when it is missing, so even a rejected call leaves an empty
		// collection on the bid.
		var links = Links(bid);
		var link = CreateLink(jobId, jobNumber, jobPriceId, jobPriceNumber);
		// A link needs a job id, a job number or a price id; a price number alone is not enough.
		if (link == null)
		{
			return false;
		}

		// An exact match is only reused, never duplicated. The method still notifies and returns
		// true.
		var existing = links.FirstOrDefault(item => SameLink(item, link));
		// A priced link can upgrade a job-only row. With a row {jobId J1, no price} and a new link
		// {J1, price id P1}, SameLink fails because only one side has a price id. This search then
		// finds the J1 row, which receives P1. A job-only link never folds into a priced row; it
		// is appended as its own row.
		if (existing == null && Priced(link))
		{
			existing = links.FirstOrDefault(item => JobOnly(item) && SameJob(item, link));
		}

		if (existing == null)
		{
			// Only an appended link gets an Id. Remove can later find the row by that Id.
			link.SetNewId();
			links.Add(link);
			existing = link;
		}
		else if (Priced(link) && JobOnly(existing))
		{
			// Job fields already on the row are kept; only blank ones are filled from the new
			// link.
			if (string.IsNullOrWhiteSpace(existing.jobId))
			{
				existing.jobId = link.jobId;
			}

			if (string.IsNullOrWhiteSpace(existing.jobNumber))
			{
				existing.jobNumber = link.jobNumber;
			}

			// Price fields are replaced outright, because a job-only row has none to keep.
			existing.jobPriceId = link.jobPriceId;
			existing.jobPriceNumber = link.jobPriceNumber;
		}

		// PrimaryJobNumber reads the first link that has a number, so moving a row to index 0
		// changes that result.
		if (makePrimary)
		{
			MoveFirst(links, existing);
		}

		Notify(bid);
		return true;
	}

	public static bool Remove(IBid bid, BidJobGlue link)
	{
		if (link == null)
		{
			return false;
		}

		var links = Links(bid);
		// Matches the same instance first, then the same Id, then an equal link by SameLink. The
		// first hit is removed, and nothing is notified when nothing matched.
		var match = links.FirstOrDefault(item => ReferenceEquals(item, link));

		if (match == null && !string.IsNullOrEmpty(link.Id))
		{
			match = links.FirstOrDefault(item => item.Id == link.Id);
		}

		if (match == null)
		{
			match = links.FirstOrDefault(item => SameLink(item, link));
		}

		if (match == null)
		{
			return false;
		}

		links.Remove(match);
		Notify(bid);
		return true;
	}

	/// <summary>Accepted direct propose, bid to job. Only owns bid where it fires, job pipeline does the joblite side of awarding.</summary>
	public static void AwardBidToJob(IBid bid, job job, jobExtra price)
	{
		// The status is set before the link is added, even when the price has no Id and only a
		// job-only link results.
		bid.Status = BidStatus.AWARDED;
		if (price == null || string.IsNullOrEmpty(price.Id))
		{
			// A price without an Id gives a job-only link. A price with an Id but an empty Number
			// still links by its Id.
			Add(bid, job.Id, job.number, null, null);
			return;
		}

		Add(bid, job.Id, job.number, price.Id, price.Number);
	}

	/// <summary>
	/// Gives one caption line per link with text. A link {jobNumber "24-123", jobPriceNumber "X2"}
	/// gives "24-123 X2". The bid's own jobNumber and jobPriceNumber are used only when no link
	/// produced a line; a null bid gives an empty list.
	/// </summary>
	public static IReadOnlyList<string> CaptionLines(IBid? bid)
	{
		if (bid == null)
		{
			return Array.Empty<string>();
		}

		var lines = new List<string>();
		if (bid.jobLinks != null)
		{
			foreach (var link in bid.jobLinks)
			{
				var line = Label(link?.jobNumber, link?.jobPriceNumber, null);
				if (line.Length > 0)
				{
					lines.Add(line);
				}
			}
		}

		if (lines.Count == 0)
		{
			var legacy = Label(bid.jobNumber, bid.jobPriceNumber, null);
			if (legacy.Length > 0)
			{
				lines.Add(legacy);
			}
		}

		return lines;
	}

	/// <summary>
	/// Gives an empty string when there are no lines.
	/// </summary>
	public static string Caption(IBid? bid) => string.Join("\n", CaptionLines(bid));

	/// <summary>
	/// Returns the first link with a non-blank number, trimmed. Failing that it returns the bid's
	/// own jobNumber, and null when both are blank.
	/// </summary>
	public static string? PrimaryJobNumber(IBid? bid)
	{
		if (bid?.jobLinks != null)
		{
			foreach (var link in bid.jobLinks)
			{
				if (!string.IsNullOrWhiteSpace(link?.jobNumber))
				{
					return link.jobNumber.Trim();
				}
			}
		}

		return string.IsNullOrWhiteSpace(bid?.jobNumber) ? null : bid!.jobNumber.Trim();
	}

	/// <summary>
	/// The job date comes from the local clock, with the time dropped. The estimator is replaced
	/// only when the bid has a usable one, and the address step is skipped when the bid has none.
	/// </summary>
	public static void FillNewJob(IJob job, IBid bid)
	{
		job.name = bid.name;
		job.customer = bid.customer;
		job.SetContact(bid.Contact);
		job.date = DateTime.Now.Date;
		job.ContractAmount = bid.DisplayPrice;
		job.bidId = bid.Id;

		var estimator = EstimatorCopy(bid);
		if (estimator != null)
		{
			job.estimator = estimator;
		}

		bid.address?.CopyTo(job);
	}

	/// <summary>
	/// Returns null when there is no estimator, or when it has neither Id nor DisplayName.
	/// Otherwise `with { }` gives a shallow record copy, so the job does not share the bid's
	/// instance.
	/// </summary>
	public static UserLink? EstimatorCopy(IBid? bid)
	{
		var estimator = bid?.estimator;
		if (estimator == null || string.IsNullOrWhiteSpace(estimator.Id) && string.IsNullOrWhiteSpace(estimator.DisplayName))
		{
			return null;
		}

		return estimator with { };
	}

	/// <summary>List price from bid when jobadd has no alt. Price uses accepted value when set, otherwise the card price.</summary>
	public static jobExtra CreateBaseJobPrice(job job, IBid bid, string? number = null)
	{
		// Builds a new price row with a fresh Id, accepted and in NEW status. It is tied to the
		// job by id and number and to the bid by id and number. Null values on either side become
		// empty strings.
		var price = new jobExtra();
		price.SetNewId();
		price.CompanyId = job.CompanyId;
		price.DateCreated = DateTime.Now.Date;
		price.jobId = job.Id ?? string.Empty;
		price.jobno = job.number ?? string.Empty;
		price.Status = JobStatus.NEW;
		// A blank number argument gives the price number "BASE".
		price.Number = string.IsNullOrWhiteSpace(number) ? "BASE" : number!.Trim();
		price.BidId = bid.Id ?? string.Empty;
		price.BidNo = bid.number ?? string.Empty;
		price.Price = bid.AcceptedPrice > 0m ? bid.AcceptedPrice : ((IDisplayPrice)bid).DisplayPrice;
		price.Accepted = true;
		var estimator = EstimatorCopy(bid);
		if (estimator != null)
		{
			price.estimator = estimator;
		}

		price.JobType = bid.jobType ?? string.Empty;
		// FobPrice is copied only when the job type mentions both "FOB" and "Install", ignoring
		// case; otherwise it keeps its default.
		if (price.JobType.Contains("FOB", StringComparison.OrdinalIgnoreCase)
			&& price.JobType.Contains("Install", StringComparison.OrdinalIgnoreCase))
		{
			price.FobPrice = bid.FobPrice;
		}

		return price;
	}

	/// <summary>
	/// typed must not be null. Input that parses as a job link gives its bare job number, so "24123
	/// x2" gives "24-123". Other input is returned trimmed.
	/// </summary>
	public static string JobNumberSearchText(string typed)
	{
		var text = typed.Trim();
		return TryParseJobLink(text, out var parsed) ? parsed.JobNumber : text;
	}

	/// <summary>
	/// A job qualifies through JobMatchesTyped, using both the raw text and the normalized query.
	/// Each non-null price tied to that job by id or jobno becomes one row. Rows are sorted by job
	/// number, then price number, ignoring case; cost is jobs times prices.
	/// </summary>
	public static IReadOnlyList<JobPriceChoice> ListJobPrices(string typed, IEnumerable<job> jobs, IEnumerable<jobExtra> extras)
	{
		if (string.IsNullOrWhiteSpace(typed) || jobs == null || extras == null)
		{
			return Array.Empty<JobPriceChoice>();
		}

		var text = typed.Trim();
		if (text.Length < MinimumJobPriceSearchLength)
		{
			return Array.Empty<JobPriceChoice>();
		}

		var query = JobNumberSearchText(text);

		var priceList = extras.Where(e => e != null).ToList();
		var rows = new List<JobPriceChoice>();
		foreach (var job in jobs)
		{
			if (job == null || string.IsNullOrWhiteSpace(job.number) || !JobMatchesTyped(job.number, text, query))
			{
				continue;
			}

			foreach (var extra in priceList)
			{
				if (!ExtraBelongsToJob(extra, job))
				{
					continue;
				}

				rows.Add(JobPriceChoice.From(job, extra));
			}
		}

		return rows
			.OrderBy(c => c.JobNumber, StringComparer.OrdinalIgnoreCase)
			.ThenBy(c => c.JobPriceNumber, StringComparer.OrdinalIgnoreCase)
			.ToList();
	}

	/// <summary>Job only and job and price for one dropdown. Uses joblite numbers so hits exist before backfill.</summary>
	public static IReadOnlyList<JobPriceChoice> ListJobLinkChoices(string typed, IEnumerable<job> jobs,
		IEnumerable<jobExtra> extras)
	{
		// extras is not checked for null here. A null extras makes ListJobPrices return nothing,
		// so only job-only rows come back.
		if (string.IsNullOrWhiteSpace(typed) || jobs == null)
		{
			return Array.Empty<JobPriceChoice>();
		}

		var text = typed.Trim();
		if (text.Length < MinimumJobPriceSearchLength)
		{
			return Array.Empty<JobPriceChoice>();
		}

		var query = JobNumberSearchText(text);
		// The untrimmed typed is passed because ListJobPrices trims and checks it again.
		var prices = ListJobPrices(typed, jobs, extras);
		var rows = new List<JobPriceChoice>();
		foreach (var job in jobs)
		{
			if (job == null || string.IsNullOrWhiteSpace(job.number) || !JobMatchesTyped(job.number, text, query))
			{
				continue;
			}

			var number = job.number!;
			// The job-only row comes before that job's priced rows. Its price id and number are
			// empty and it carries the job number twice.
			rows.Add(new JobPriceChoice(job.Id ?? string.Empty, number, string.Empty, string.Empty, null, number));
			// A priced row is repeated under every job that matches it by id or by number. Rows
			// follow the order of jobs and are not sorted again.
			foreach (var priced in prices)
			{
				if (string.Equals(priced.JobId, job.Id, StringComparison.Ordinal)
					|| string.Equals(priced.JobNumber, number, StringComparison.OrdinalIgnoreCase))
				{
					rows.Add(priced);
				}
			}
		}

		return rows;
	}

	/// <summary>What the bid display shows now, read from the bid's own job price fields.</summary>
	public static JobPriceChoice? ChoiceFromBid(IBid? bid)
	{
		// Reads only the bid's own price fields and never its links. It returns null unless a
		// price id or price number is set.
		if (bid == null)
		{
			return null;
		}

		if (string.IsNullOrWhiteSpace(bid.jobPriceId) && string.IsNullOrWhiteSpace(bid.jobPriceNumber))
		{
			return null;
		}

		var jobNumber = bid.jobNumber ?? string.Empty;
		var priceNumber = bid.jobPriceNumber ?? string.Empty;
		return new JobPriceChoice(bid.jobId ?? string.Empty, jobNumber,
			bid.jobPriceId ?? string.Empty, priceNumber, null, Label(jobNumber, priceNumber, null));
	}

	/// <summary>Tie bid to price by id when GUID fields agree and price is this bid's or unclaimed. <paramref name="priceJob"/> needed for altnumber only pricing rows.</summary>
	public static bool AcceptsJobPriceIdLink(IBid? bid, IJobExtra? price, job? priceJob = null)
	{
		// Three gates must all pass. The bid's jobPriceId and the price Id must be the same
		// document, bare or prefixed. The price must sit on the bid's job. The price must be
		// unclaimed or claimed by this bid.
		if (bid == null || price == null)
		{
			return false;
		}

		if (!SameDocumentId(bid.jobPriceId, price.Id, JobExtraIdPrefix))
		{
			return false;
		}

		if (!PriceBelongsToBidJob(bid, price, priceJob))
		{
			return false;
		}

		// A blank BidId means no bid has claimed the price.
		var priceBidId = (price.BidId ?? string.Empty).Trim();
		return priceBidId.Length == 0 || SameDocumentId(priceBidId, bid.Id, BidIdPrefix);
	}

	/// <summary>Genuine BidNo match for sibling revisions. Not a link: skip when any altnumber names this price's job and number.</summary>
	public static bool AcceptsBidNoMatch(IBid? bid, IJobExtra? price, IEnumerable<IBid> otherBids, job? priceJob = null)
	{
		// Applies only to unclaimed prices whose BidNo equals the bid number, ignoring case. For
		// example, a price with BidNo "JP81-1601", Number "X2" and jobno "24-123" is refused when
		// a bid "JP81-1700" has altnumber "24-123 X2". The bid "JP81-1601R1" is skipped as the
		// same family.
		if (bid == null || price == null || otherBids == null)
		{
			return false;
		}

		if (!string.IsNullOrWhiteSpace(price.BidId))
		{
			return false;
		}

		var priceBidNo = (price.BidNo ?? string.Empty).Trim();
		var bidNumber = (bid.number ?? string.Empty).Trim();
		if (priceBidNo.Length == 0 || bidNumber.Length == 0
			|| !string.Equals(priceBidNo, bidNumber, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		// The price suffix is stripped, so a jobno of "24-123 X2" compares as "24-123".
		var jobNumber = JobNumberOnly(PriceJobNumber(price, priceJob));
		var priceNumber = (price.Number ?? string.Empty).Trim();
		foreach (var other in otherBids)
		{
			if (other == null || SameBidFamily(bid, other))
			{
				continue;
			}

			if (AltnumberNamesJobPrice(other.altnumber, jobNumber, priceNumber))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>Job number for altnumber lookup. Explicit first, else the job on a BidNo price. Empty when nothing names a job.</summary>
	public static string AltnumberLookupJobNumber(string? requestedJobNumber, IEnumerable<IJobExtra?>? prices)
	{
		// A typed job number wins and is reduced to its bare form.
		if (!string.IsNullOrWhiteSpace(requestedJobNumber))
		{
			var typed = JobNumberOnly(requestedJobNumber);
			return typed.Length > 0 ? typed : requestedJobNumber!.Trim();
		}

		if (prices == null)
		{
			return string.Empty;
		}

		// Without a typed number, the first unclaimed price with a BidNo that yields a job number
		// is used. Only concrete jobExtra rows carry jobno here, so other price types give
		// nothing.
		foreach (var price in prices)
		{
			if (price == null || !string.IsNullOrWhiteSpace(price.BidId) || string.IsNullOrWhiteSpace(price.BidNo))
			{
				continue;
			}

			var job = JobNumberOnly(PriceJobNumber(price, null));
			if (job.Length > 0)
			{
				return job;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// True only when there is a job number to look up and at least one price is unclaimed but has
	/// a BidNo.
	/// </summary>
	public static bool NeedsAltnumberLookup(string? jobNumber, IEnumerable<IJobExtra?>? prices)
	{
		if (AltnumberLookupJobNumber(jobNumber, prices).Length == 0)
		{
			return false;
		}

		return prices != null && prices.Any(p => p != null && string.IsNullOrWhiteSpace(p.BidId) && !string.IsNullOrWhiteSpace(p.BidNo));
	}

	/// <summary>Match altnumber as job number, job number plus price, or the same without the dash.</summary>
	public static IQueryable<bid> WithAltnumber(IQueryable<bid> bids, string? jobNumber)
	{
		// Blank input gives a filter that returns no rows rather than all rows.
		var number = JobNumberOnly(jobNumber);
		if (number.Length == 0)
		{
			return bids.Where(b => false);
		}

		// For "24-123" the compact form is "24123", and altnumber may contain either. These are
		// substring tests, so "24-1234" also matches "24-123".
		var compact = number.Replace("-", "");
		if (string.Equals(compact, number, StringComparison.Ordinal))
		{
			return bids.Where(b => b.altnumber != null && b.altnumber != "" && b.altnumber.Contains(number));
		}

		return bids.Where(b => b.altnumber != null && b.altnumber != ""
			&& (b.altnumber.Contains(number) || b.altnumber.Contains(compact)));
	}

	/// <summary>
	/// Projects only Id, number and altnumber.
	/// </summary>
	public static IQueryable<BidAltnumberClaim> AltnumberClaims(IQueryable<bid> bids, string? jobNumber) =>
		WithAltnumber(bids, jobNumber).Select(b => new BidAltnumberClaim { Id = b.Id, number = b.number, altnumber = b.altnumber });

	/// <summary>Bid numbers for one job and all its job extra rows. Id ties need <paramref name="knownBids"/> when bid.jobPriceId is empty.</summary>
	public static IReadOnlyList<string> DeriveBidNumbers(IEnumerable<IJobExtra?>? prices,
		IEnumerable<IBid?>? bidsWithAltnumber,
		IEnumerable<IBid?>? knownBids,
		string? jobNumber,
		string? jobId = null)
	{
		// Collects bid numbers in first-seen order, deduplicated ignoring case, with the first
		// spelling kept. Claimed prices give the number of the matching known bid, or their BidNo
		// when no known bid matches. Unclaimed prices give their BidNo when AcceptsBidNoMatch
		// allows it. Known bids whose jobPriceId points at one of the prices are added last, if
		// AcceptsJobPriceIdLink allows them.
		var numbers = new List<string>();
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var priceList = prices?.Where(p => p != null).ToList() ?? new List<IJobExtra?>();
		var bidCandidates = knownBids?.Where(b => b != null).ToList();
		// A placeholder job built from the arguments supplies job context for prices that lack
		// their own.
		var priceJob = PriceJob(jobId, jobNumber);

		void AddNumber(string? value)
		{
			var number = value?.Trim() ?? string.Empty;
			if (number.Length == 0 || !seen.Add(number))
			{
				return;
			}

			numbers.Add(number);
		}

		foreach (var price in priceList)
		{
			if (!string.IsNullOrWhiteSpace(price!.BidId))
			{
				var linked = FindBid(bidCandidates, price.BidId);
				AddNumber(linked?.number ?? price.BidNo);
				continue;
			}

			var priceBidNo = price.BidNo?.Trim() ?? string.Empty;
			if (priceBidNo.Length == 0)
			{
				continue;
			}

			// A temporary bid carrying only the BidNo. With no Id, the family check compares
			// numbers. A null bidsWithAltnumber makes AcceptsBidNoMatch refuse, so unclaimed
			// prices then add nothing.
			if (AcceptsBidNoMatch(new bid { number = priceBidNo }, price, bidsWithAltnumber, priceJob))
			{
				AddNumber(priceBidNo);
			}
		}

		if (bidCandidates != null)
		{
			foreach (var bid in bidCandidates)
			{
				// A bid with an empty jobPriceId never matches here, because SameDocumentId needs
				// a non-empty left side.
				var price = priceList.FirstOrDefault(p => SameDocumentId(bid!.jobPriceId, p!.Id, JobExtraIdPrefix));
				if (price == null || !AcceptsJobPriceIdLink(bid, price, priceJob))
				{
					continue;
				}

				AddNumber(bid.number);
			}
		}

		return numbers;
	}

	/// <summary>
	/// For every price Id and BidId, adds the trimmed, bare and prefixed forms plus the lowercase
	/// of each, deduplicated ordinally. "jobExtra~Ab1" gives "jobExtra~Ab1", "jobextra~ab1", "Ab1"
	/// and "ab1"; the rebuilt prefixed form is already present.
	/// </summary>
	public static IReadOnlyList<string> RelatedBidIdNeedles(IEnumerable<IJobExtra?>? prices)
	{
		var needles = new List<string>();
		var seen = new HashSet<string>(StringComparer.Ordinal);
		if (prices == null)
		{
			return needles;
		}

		foreach (var price in prices)
		{
			if (price == null)
			{
				continue;
			}

			AddNeedle(needles, seen, price.Id, JobExtraIdPrefix);
			AddNeedle(needles, seen, price.BidId, BidIdPrefix);
		}

		return needles;
	}

	/// <summary>
	/// needles must not be null. Blank needles are dropped and the rest lowercased, and an empty
	/// result gives a filter with no rows.
	/// </summary>
	public static IQueryable<bid> WhereIdOrJobPriceId(IQueryable<bid> bids, IReadOnlyList<string> needles)
	{
		var lowered = new List<string>();
		var seen = new HashSet<string>(StringComparer.Ordinal);
		foreach (var needle in needles)
		{
			if (string.IsNullOrEmpty(needle))
			{
				continue;
			}

			var low = needle.ToLowerInvariant();
			if (seen.Add(low))
			{
				lowered.Add(low);
			}
		}

		if (lowered.Count == 0)
		{
			return bids.Where(b => false);
		}

		// Both sides are lowercased, so a match does not depend on the case stored in the
		// document.
		return bids.Where(b =>
			lowered.Contains(b.Id.ToLower()) ||
			b.jobPriceId != null && lowered.Contains(b.jobPriceId.ToLower()));
	}

	public static void CopyBidHeader(bid source, bid destination, bool revision)
	{
		UpsertService.CopyDocTo(source, destination, true,
			nameof(bid.number), nameof(bid.manualPrice), nameof(bid.bidId), "jobLinks");
		// Runs after the copy, so the destination never keeps the source's price id and number.
		ClearCopiedJobPrice(destination);

		// Only a revision gets the links, each copied with a new Id.
		if (revision)
		{
			CopyJobLinks(source, destination);
		}
	}

	public static void PasteBidHeader(bid source, bid target)
	{
		UpsertService.CopyDocTo(source, target, true,
			nameof(bid.Id),
			nameof(bid.number),
			nameof(bid.Revision),
			nameof(bid.Contact),
			nameof(bid.customer),
			nameof(bid.date),
			nameof(bid.JobWalkDate),
			nameof(bid.Status),
			nameof(bid.StatusHistory),
			nameof(bid.StatusNote),
			nameof(bid.StatusNoteHistory),
			nameof(bid.altnumber),
			nameof(bid.name),
			"jobLinks",
			nameof(bid.jobPriceId),
			nameof(bid.jobPriceNumber));
	}

	public static void CopyJobLinks(IBid? source, IBid? destination)
	{
		// Copying a bid onto itself does nothing.
		if (source == null || destination == null || ReferenceEquals(source, destination))
		{
			return;
		}

		// Always builds a new collection, bound to the destination under "jobLinks" when it is an
		// IDocument. The destination's old links are replaced, and a source without links leaves
		// an empty list.
		var links = destination is IDocument document
			? new ObservableDocumentCollection<BidJobGlue>(document, "jobLinks")
			: new ObservableDocumentCollection<BidJobGlue>();

		if (source.jobLinks != null)
		{
			foreach (var link in source.jobLinks)
			{
				if (link == null)
					continue;

				var copy = new BidJobGlue
				{
					jobId = link.jobId,
					jobNumber = link.jobNumber,
					jobPriceId = link.jobPriceId,
					jobPriceNumber = link.jobPriceNumber
				};
				// New Ids keep the copies apart from the source rows, which Remove can match by
				// Id.
				copy.SetNewId();
				links.Add(copy);
			}
		}

		destination.jobLinks = links;
		Notify(destination);
	}

	/// <summary>True when altnumber is a joblite link to the same job and price suffix as the current bid fields.</summary>
	public static bool AltnumberNamesJobPrice(string? altnumber, string? jobNumber, string? priceNumber)
	{
		// Only an altnumber that parses with a suffix counts. "24123 x2" names ("24-123", "X2")
		// and matches jobNumber "24-123 X2" with price "x2", because both jobs reduce to "24-123"
		// and comparison ignores case.
		if (!TryParseJobLink(altnumber, out var parsed) || parsed.JobPriceNumber == null)
		{
			return false;
		}

		var job = JobNumberOnly(jobNumber);
		var price = priceNumber?.Trim() ?? string.Empty;
		return job.Length > 0 && price.Length > 0
			&& Same(parsed.JobNumber, job) && Same(parsed.JobPriceNumber, price);
	}

	public static void ClearCopiedJobPrice(IBid bid)
	{
		if (bid == null)
		{
			return;
		}

		// Sets empty strings rather than null.
		bid.jobPriceId = string.Empty;
		bid.jobPriceNumber = string.Empty;
	}

	public static bool TryParseJobLink(string? value, out ParsedJobLink parsed)
	{
		// parsed stays default when parsing fails, and Plan relies on its null JobNumber in that
		// case.
		parsed = default;
		if (string.IsNullOrWhiteSpace(value))
		{
			return false;
		}

		var match = JobLinkPattern.Match(value.Trim());
		if (!match.Success)
		{
			return false;
		}

		// The dash is always put back, so "24123" and "24-123" both give "24-123".
		var jobNumber = match.Groups["year"].Value + "-" + match.Groups["num"].Value;
		string? priceNumber = null;
		if (match.Groups["price"].Success)
		{
			// The suffix is uppercased, so "base" becomes "BASE" and "x2" becomes "X2".
			priceNumber = match.Groups["price"].Value.ToUpperInvariant();
		}

		parsed = new ParsedJobLink(jobNumber, priceNumber);
		return true;
	}

	public static BidJobBackfillPlan Plan(string? altnumber, string? jobNumber, string? jobPriceNumber)
	{
		var job = jobNumber?.Trim() ?? string.Empty;
		var price = jobPriceNumber?.Trim() ?? string.Empty;

		// The result is ignored; parsedJob keeps null fields when jobNumber does not parse.
		_ = TryParseJobLink(job, out var parsedJob);

		if (!TryParseJobLink(altnumber, out var parsedAlt))
		{
			// jobNumber is composite when it parses with a suffix and differs from its bare job.
			// "24-123 X2" parses to "24-123", so it is normalized even though altnumber is no job
			// link.
			if (parsedJob.JobNumber != null && parsedJob.JobPriceNumber != null && !Same(job, parsedJob.JobNumber))
			{
				return NormalizeCompositeJobNumber(parsedJob, price);
			}

			return BidJobBackfillPlan.Leave(
				"altnumber is empty or is not a YY-NNN job number with an optional BASE or Xn suffix. Leave it as an alternate bid number.");
		}

		// With an empty jobNumber, altnumber alone decides.
		if (job.Length == 0)
		{
			return CopyIntoEmptyJobNumber(parsedAlt, price);
		}

		// Compares the bare job from jobNumber, or jobNumber as given when it does not parse, with
		// the job inside altnumber.
		if (!Same(parsedJob.JobNumber ?? job, parsedAlt.JobNumber))
		{
			return BidJobBackfillPlan.Review(
				$"jobNumber '{job}' and the job number '{parsedAlt.JobNumber}' inside altnumber disagree. Do not overwrite either field.");
		}

		// True when jobNumber carries a price suffix.
		var compositeJobNumber = parsedJob.JobPriceNumber != null && !Same(job, parsedAlt.JobNumber);
		if (parsedAlt.JobPriceNumber != null && parsedJob.JobPriceNumber != null
			&& !Same(parsedAlt.JobPriceNumber, parsedJob.JobPriceNumber))
		{
			return BidJobBackfillPlan.Review(
				$"altnumber price suffix '{parsedAlt.JobPriceNumber}' and the suffix on jobNumber '{parsedJob.JobPriceNumber}' disagree. Do not overwrite.");
		}

		// An existing jobPriceNumber is never overwritten by a different suffix.
		if (price.Length > 0 && parsedAlt.JobPriceNumber != null && !Same(price, parsedAlt.JobPriceNumber))
		{
			return BidJobBackfillPlan.Review(
				$"jobNumber already refers to {parsedAlt.JobNumber}, but jobPriceNumber '{price}' disagrees with the price suffix on altnumber. Do not overwrite.");
		}

		// The altnumber suffix wins over one on jobNumber. A price is proposed only when
		// jobPriceNumber is empty: altnumber "24-123 BASE", jobNumber "24-123" and an empty price
		// give SetPriceOnly with "BASE".
		var suffix = parsedAlt.JobPriceNumber ?? parsedJob.JobPriceNumber;
		var priceFix = price.Length == 0 ? suffix : null;

		if (compositeJobNumber && priceFix != null)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumberAndPrice,
				parsedAlt.JobNumber,
				priceFix,
				"jobNumber stores the job number plus a price suffix. Normalize jobNumber and fill the empty jobPriceNumber.");
		}

		if (compositeJobNumber)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumber,
				parsedAlt.JobNumber,
				null,
				"jobNumber stores the job number plus a price suffix. Normalize jobNumber to the job number only.");
		}

		if (priceFix != null)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetPriceOnly,
				null,
				priceFix,
				"jobNumber already matches. Copy the price suffix from altnumber into the empty jobPriceNumber.");
		}

		return BidJobBackfillPlan.Leave("jobNumber already matches the job number stored in altnumber. Leave altnumber in place.");
	}

	/// <summary>Cleanup from jobId. Job.number is the source of truth, altnumber stays a plain bid number.</summary>
	public static BidJobBackfillPlan PlanFromJobDocument(string? bidJobNumber, string? jobDocumentNumber)
	{
		// The job document's number is used and altnumber is never read.
		var doc = jobDocumentNumber?.Trim() ?? string.Empty;
		if (doc.Length == 0)
		{
			return BidJobBackfillPlan.Leave("The job document has no number to copy.");
		}

		var current = bidJobNumber?.Trim() ?? string.Empty;
		if (current.Length == 0)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumber,
				doc,
				null,
				"jobId points at a job and jobNumber is empty. Copy job.number. Do not read altnumber.");
		}

		if (Same(current, doc))
		{
			return BidJobBackfillPlan.Leave("jobNumber already matches the job document.");
		}

		// "24123" against job.number "24-123" gives SetJobNumber. "24-123 X2" gives
		// SetJobNumberAndPrice with "X2". The method is not given the bid's jobPriceNumber, so the
		// suffix is put in the plan regardless.
		if (TryParseJobLink(current, out var parsed) && Same(parsed.JobNumber, doc))
		{
			return new BidJobBackfillPlan(
				parsed.JobPriceNumber == null
					? BidJobBackfillAction.SetJobNumber
					: BidJobBackfillAction.SetJobNumberAndPrice,
				doc,
				parsed.JobPriceNumber,
				"jobNumber contains this job's number plus a price suffix. Normalize jobNumber to job.number. Write JobPriceNumber only when the bid's jobPriceNumber is empty.");
		}

		return BidJobBackfillPlan.Review(
			$"bid.jobNumber '{current}' and job.number '{doc}' disagree. Do not overwrite jobNumber.");
	}

	/// <summary>
	/// Always proposes the job number from altnumber. A price is proposed only when altnumber has a
	/// suffix and jobPriceNumber is empty; a matching or conflicting price is left as is.
	/// </summary>
	private static BidJobBackfillPlan CopyIntoEmptyJobNumber(ParsedJobLink parsedAlt, string price)
	{
		if (parsedAlt.JobPriceNumber == null)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumber,
				parsedAlt.JobNumber,
				null,
				"jobNumber is empty. Copy the job number parsed from altnumber. Do not clear altnumber.");
		}

		if (price.Length == 0)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumberAndPrice,
				parsedAlt.JobNumber,
				parsedAlt.JobPriceNumber,
				"jobNumber is empty. Copy the job number and the BASE or Xn suffix from altnumber. Do not clear altnumber.");
		}

		if (Same(price, parsedAlt.JobPriceNumber))
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumber,
				parsedAlt.JobNumber,
				null,
				"jobNumber is empty and jobPriceNumber already matches the altnumber suffix. Copy the job number only.");
		}

		return new BidJobBackfillPlan(
			BidJobBackfillAction.SetJobNumber,
			parsedAlt.JobNumber,
			null,
			$"jobNumber is empty. Copy the job number from altnumber. jobPriceNumber '{price}' disagrees with suffix '{parsedAlt.JobPriceNumber}', so do not overwrite the price.");
	}

	/// <summary>
	/// Plan calls this only when the current jobNumber parsed with a suffix. An empty price gets
	/// the suffix, a different price gives Review, and an equal price needs only the job number
	/// normalized.
	/// </summary>
	private static BidJobBackfillPlan NormalizeCompositeJobNumber(ParsedJobLink parsedCurrent, string price)
	{
		if (price.Length == 0)
		{
			return new BidJobBackfillPlan(
				BidJobBackfillAction.SetJobNumberAndPrice,
				parsedCurrent.JobNumber,
				parsedCurrent.JobPriceNumber,
				"jobNumber itself is a job number plus a price suffix. Normalize it and fill the empty jobPriceNumber. altnumber is not a job link.");
		}

		if (parsedCurrent.JobPriceNumber != null && !Same(price, parsedCurrent.JobPriceNumber))
		{
			return BidJobBackfillPlan.Review(
				"jobNumber contains a price suffix that disagrees with jobPriceNumber. Do not overwrite.");
		}

		return new BidJobBackfillPlan(
			BidJobBackfillAction.SetJobNumber,
			parsedCurrent.JobNumber,
			null,
			"jobNumber contains a price suffix. Normalize it to the job number. jobPriceNumber already matches.");
	}

	private static ObservableDocumentCollection<BidJobGlue> Links(IBid bid)
	{
		// The collection is created on first use, bound to the bid under "jobLinks" when the bid
		// is an IDocument.
		if (bid.jobLinks == null)
		{
			bid.jobLinks = bid is IDocument document
				? new ObservableDocumentCollection<BidJobGlue>(document, "jobLinks")
				: new ObservableDocumentCollection<BidJobGlue>();
		}

		return bid.jobLinks;
	}

	private static BidJobGlue? CreateLink(string jobId, string jobNumber, string jobPriceId, string jobPriceNumber)
	{
		// All parts are trimmed and nulls become empty strings.
		var id = jobId?.Trim() ?? string.Empty;
		var number = jobNumber?.Trim() ?? string.Empty;
		var priceId = jobPriceId?.Trim() ?? string.Empty;
		var price = jobPriceNumber?.Trim() ?? string.Empty;

		// The number is split only when no price number was given and it carries a suffix. "24-123
		// X2" with no price gives "24-123" and "X2", while "24123" stays as typed.
		if (price.Length == 0 && TryParseJobLink(number, out var parsed)
			&& parsed.JobPriceNumber != null && parsed.JobNumber != null)
		{
			number = parsed.JobNumber;
			price = parsed.JobPriceNumber;
		}

		// The returned link has no Id yet; Add assigns one only when it appends the link.
		if (id.Length == 0 && number.Length == 0 && priceId.Length == 0)
		{
			return null;
		}

		return new BidJobGlue
		{
			jobId = id,
			jobNumber = number,
			jobPriceId = priceId,
			jobPriceNumber = price
		};
	}

	/// <summary>
	/// Priced and JobOnly are exact opposites. A link is priced when it has a price id or a
	/// non-blank price number.
	/// </summary>
	private static bool Priced(BidJobGlue link) =>
		!string.IsNullOrEmpty(link.jobPriceId) || !string.IsNullOrWhiteSpace(link.jobPriceNumber);

	private static bool JobOnly(BidJobGlue link) =>
		string.IsNullOrEmpty(link.jobPriceId) && string.IsNullOrWhiteSpace(link.jobPriceNumber);

	// Job id when both have one, else number
	private static bool SameJob(BidJobGlue? left, BidJobGlue? right)
	{
		// When only one side has an id, the numbers decide; a blank number never matches.
		var leftId = left?.jobId?.Trim() ?? string.Empty;
		var rightId = right?.jobId?.Trim() ?? string.Empty;
		if (leftId.Length > 0 && rightId.Length > 0)
		{
			return string.Equals(leftId, rightId, StringComparison.Ordinal);
		}

		var leftNumber = left?.jobNumber?.Trim() ?? string.Empty;
		var rightNumber = right?.jobNumber?.Trim() ?? string.Empty;
		return leftNumber.Length > 0 && string.Equals(leftNumber, rightNumber, StringComparison.OrdinalIgnoreCase);
	}

	// Job price id when present, else job id field then number
	private static bool SameLink(BidJobGlue? left, BidJobGlue? right)
	{
		if (left == null || right == null)
		{
			return false;
		}

		// Once either side has a price id, only that id decides. Two links for the same job, one
		// with a price id and one without, never match.
		if (!string.IsNullOrEmpty(left.jobPriceId) || !string.IsNullOrEmpty(right.jobPriceId))
		{
			return !string.IsNullOrEmpty(left.jobPriceId)
				&& string.Equals(left.jobPriceId, right.jobPriceId, StringComparison.Ordinal);
		}

		if (!string.IsNullOrEmpty(left.jobId) || !string.IsNullOrEmpty(right.jobId))
		{
			// When only one side has a job id, the links do not match even if their numbers agree.
			if (!string.IsNullOrEmpty(left.jobId) && string.Equals(left.jobId, right.jobId, StringComparison.Ordinal))
			{
				return string.Equals(left.jobPriceNumber?.Trim(), right.jobPriceNumber?.Trim(), StringComparison.OrdinalIgnoreCase);
			}

			return false;
		}

		// Number comparison ignores case and surrounding spaces. Equal numbers still need equal
		// price numbers.
		if (string.Equals(left.jobNumber?.Trim(), right.jobNumber?.Trim(), StringComparison.OrdinalIgnoreCase))
		{
			return string.Equals(left.jobPriceNumber?.Trim(), right.jobPriceNumber?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		return false;
	}

	private static void MoveFirst(ObservableDocumentCollection<BidJobGlue> links, BidJobGlue link)
	{
		var index = links.IndexOf(link);
		// An index of 0 means the row is already first, and -1 means it is absent.
		if (index <= 0)
		{
			return;
		}

		links.RemoveAt(index);
		links.Insert(0, link);
	}

	private static void Notify(IBid target)
	{
		// Only bid and bidVM are notified; any other IBid gets no notification.
		if (target is bid card)
		{
			card.NotifyJobLinksChanged();
			return;
		}

		if (target is bidVM view)
		{
			view.NotifyJobLinksChanged();
		}
	}

	private static bool JobNumberEquals(string linkNumber, string jobNumber, StringComparison comparison)
	{
		// Blank numbers never count as equal.
		if (string.IsNullOrWhiteSpace(linkNumber) || string.IsNullOrWhiteSpace(jobNumber))
		{
			return false;
		}

		return string.Equals(linkNumber.Trim(), jobNumber.Trim(), comparison);
	}


	private static bool JobMatchesTyped(string jobNumber, string typed, string query)
	{
		// First test: the job number contains the normalized query. For job "24-123", typed "24123
		// base" gives the query "24-123" and matches.
		if (jobNumber.Contains(query, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		// Second test, for job numbers outside the pattern. Typed "JP81-1474 x3" starts with job
		// "JP81-1474", and the rest "x3" is a price suffix.
		if (!typed.StartsWith(jobNumber, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		var rest = typed.Substring(jobNumber.Length).Trim();
		return rest.Length == 0 || IsPriceSuffix(rest);
	}

	private static bool IsPriceSuffix(string rest)
	{
		if (rest.Equals("BASE", StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		// "X" alone is rejected by the length check. "X12" passes and "X1a" fails.
		if (rest.Length > 1 && (rest[0] == 'X' || rest[0] == 'x'))
		{
			return rest.Skip(1).All(char.IsDigit);
		}

		return false;
	}

	/// <summary>Bare Id with optional Document.SetNewId type~ prefix removed.</summary>
	public static string BareDocumentId(string? id, string typeName)
	{
		// "bid~42" gives "42". A value that is only the prefix, such as "bid~", is kept whole. The
		// prefix is matched ignoring case.
		var value = id?.Trim() ?? string.Empty;
		if (value.Length == 0)
		{
			return string.Empty;
		}

		var prefix = typeName + "~";
		if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && value.Length > prefix.Length)
		{
			return value.Substring(prefix.Length);
		}

		return value;
	}

	/// <summary>Same document id whether one side is bare or type~ prefixed.</summary>
	public static bool SameDocumentId(string? left, string? right, string typeName)
	{
		var leftBare = BareDocumentId(left, typeName);
		var rightBare = BareDocumentId(right, typeName);
		// A blank left side never matches, and the bare ids compare ignoring case.
		return leftBare.Length > 0 && string.Equals(leftBare, rightBare, StringComparison.OrdinalIgnoreCase);
	}

	private static void AddNeedle(List<string> needles, HashSet<string> seen, string? id, string typeName)
	{
		var trimmed = id?.Trim() ?? string.Empty;
		if (trimmed.Length == 0)
		{
			return;
		}

		AddNeedleValue(trimmed);
		var bare = BareDocumentId(trimmed, typeName);
		AddNeedleValue(bare);
		AddNeedleValue(typeName + "~" + bare);

		// Both the value and its lowercase are recorded, so a needle already present in any case
		// is not repeated.
		void AddNeedleValue(string value)
		{
			if (value.Length == 0 || !seen.Add(value))
			{
				return;
			}

			needles.Add(value);
			var lower = value.ToLowerInvariant();
			if (seen.Add(lower))
			{
				needles.Add(lower);
			}
		}
	}

	/// <summary>Job row for jobId. Job.Id is source of truth, jobNumber context.</summary>
	private static job? PriceJob(string? jobId, string? jobNumber)
	{
		// Builds an unloaded placeholder job from the two values, or null when both are blank.
		if (string.IsNullOrWhiteSpace(jobId) && string.IsNullOrWhiteSpace(jobNumber))
		{
			return null;
		}

		return new job
		{
			Id = jobId ?? string.Empty,
			number = jobNumber ?? string.Empty
		};
	}

	private static IBid? FindBid(IEnumerable<IBid?>? bids, string? id)
	{
		if (bids == null || string.IsNullOrWhiteSpace(id))
		{
			return null;
		}

		// The caller has removed null entries; ids match bare or prefixed.
		return bids.FirstOrDefault(b => SameDocumentId(b!.Id, id, BidIdPrefix));
	}

	private static string PriceJobNumber(IJobExtra? price, job? priceJob)
	{
		// Only a concrete jobExtra has jobno, and its own value wins over the placeholder job's
		// number.
		if (price is jobExtra extra)
		{
			return FirstText(extra.jobno, priceJob?.number);
		}

		return priceJob?.number?.Trim() ?? string.Empty;
	}

	/// <summary>Job id and number on the price must match the bid.</summary>
	private static bool PriceBelongsToBidJob(IBid bid, IJobExtra? price, job? priceJob)
	{
		// Each of id and number is compared only when both sides have it, and at least one must be
		// present. A bid with no jobId and jobNumber "24-123 X2" fits a price with jobno "24-123",
		// because suffixes are stripped.
		var bidJobId = bid.jobId?.Trim() ?? string.Empty;
		var bidJobNumber = JobNumberOnly(bid.jobNumber);
		// The price's job id is read only when the price implements IJobId; otherwise the
		// placeholder job's Id is used.
		var priceJobId = FirstText((price as IJobId)?.jobId, priceJob?.Id);
		var priceJobNumber = JobNumberOnly(PriceJobNumber(price, priceJob));
		var hasJobId = bidJobId.Length > 0 && priceJobId.Length > 0;
		var hasJobNumber = bidJobNumber.Length > 0 && priceJobNumber.Length > 0;
		if (!hasJobId && !hasJobNumber)
		{
			return false;
		}

		if (hasJobId && !string.Equals(bidJobId, priceJobId, StringComparison.Ordinal))
		{
			return false;
		}

		return !hasJobNumber || Same(bidJobNumber, priceJobNumber);
	}

	private static string JobNumberOnly(string? value)
	{
		// A value that does not parse is returned trimmed, not emptied.
		var trimmed = value?.Trim() ?? string.Empty;
		if (trimmed.Length == 0)
		{
			return string.Empty;
		}

		return TryParseJobLink(trimmed, out var parsed) ? parsed.JobNumber : trimmed;
	}

	private static string FirstText(params string?[] values)
	{
		// Returns the first non-blank value, trimmed, or an empty string.
		foreach (var value in values)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				return value!.Trim();
			}
		}

		return string.Empty;
	}

	/// <summary>Strip R1, R2. A revision is the same work, JP81-1601 and JP81-1601R1 are one bid for sibling matching.</summary>
	public static string BidFamilyNumber(string? number)
	{
		var text = number?.Trim() ?? string.Empty;
		return text.Length == 0 ? string.Empty : RevisionSuffix.Replace(text, string.Empty);
	}

	private static bool SameBidFamily(IBid left, IBid right)
	{
		// The same bid, by instance, id or number, counts as family. Otherwise the numbers with
		// revision suffixes removed must be equal and non-empty.
		if (SameBid(left, right))
		{
			return true;
		}

		var leftFamily = BidFamilyNumber(left.number);
		var rightFamily = BidFamilyNumber(right.number);
		return leftFamily.Length > 0 && string.Equals(leftFamily, rightFamily, StringComparison.OrdinalIgnoreCase);
	}

	private static bool SameBid(IBid left, IBid right)
	{
		if (ReferenceEquals(left, right))
		{
			return true;
		}

		// Matches on id bare or prefixed, then on a non-empty number ignoring case.
		if (SameDocumentId(left.Id, right.Id, BidIdPrefix))
		{
			return true;
		}

		var leftNumber = left.number?.Trim() ?? string.Empty;
		var rightNumber = right.number?.Trim() ?? string.Empty;
		return leftNumber.Length > 0 && string.Equals(leftNumber, rightNumber, StringComparison.OrdinalIgnoreCase);
	}

	private static bool ExtraBelongsToJob(jobExtra extra, job job)
	{
		// Matches on job id ordinally, or on jobno ignoring case.
		if (!string.IsNullOrEmpty(extra.jobId) && extra.jobId == job.Id)
		{
			return true;
		}

		return !string.IsNullOrWhiteSpace(extra.jobno)
			&& extra.jobno.Equals(job.number, StringComparison.OrdinalIgnoreCase);
	}

	public static string Label(string? jobNumber, string? priceNumber, string? scope)
	{
		var job = jobNumber?.Trim() ?? string.Empty;
		var price = priceNumber?.Trim() ?? string.Empty;
		// ("24-123", "X2", null) gives "24-123 X2". With only one of the two present, that one is
		// returned alone.
		var stack = string.IsNullOrEmpty(price) ? job : string.IsNullOrEmpty(job) ? price : job + " " + price;

		if (string.IsNullOrWhiteSpace(scope))
		{
			return stack;
		}

		// A scope is joined with " - ". ("", "X2", "Roof") gives "X2 - Roof", and with no job or
		// price only the scope is returned.
		return stack.Length > 0 ? stack + " - " + scope.Trim() : scope.Trim();
	}

	/// <summary>
	/// Trims both sides and ignores case. Two nulls are equal, but null and "" are not.
	/// </summary>
	private static bool Same(string? left, string? right)
		=> string.Equals(left?.Trim(), right?.Trim(), StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// The pattern must match the whole trimmed string and ignores case. A space between number and
	/// suffix is optional, so "24-123x2" also parses.
	/// </summary>
	private static readonly Regex JobLinkPattern = new(
		@"^(?<year>\d{2})-?(?<num>\d{3})(?:\s*(?<price>BASE|X\d+))?$",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Only an R followed by digits at the very end is removed, so "JP81-1601R1" becomes
	/// "JP81-1601".
	/// </summary>
	private static readonly Regex RevisionSuffix = new(
		@"R\d+$",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
}
