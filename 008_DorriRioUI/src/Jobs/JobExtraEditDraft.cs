/*
 * Backs an edit dialog for a job extra. A snapshot captures the extra's fields and price rows
 * before editing, a draft holds the user's values, and the snapshot compares the two to report
 * dirtiness. On save, ApplyDraftAsync commits each changed field through JobExtrasEdit.CommitExtra
 * with the job recalc deferred. A bid change retires the departing rows and swaps in the new bid's
 * rows; edited price rows are then recalculated one by one, and one job recalc runs if any scalar
 * field changed. If any step throws, the snapshot is written back onto the extra and the exception
 * is rethrown. Rows are matched between snapshot, draft and extra by PriceKey, except in
 * PricesDirty, which compares them by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;

namespace Dorririo.UI.Jobs;

/// <summary>Snapshot of an extra before editing — restore on Cancel, commit on Save.</summary>
public sealed class JobExtraEditorSnapshot
{
    private readonly string _scope;
    private readonly decimal _price;
    private readonly decimal _fobPrice;
    private readonly DateTime _dateCreated;
    private readonly string _customerOrderNumber;
    private readonly string _bidNo;
    private readonly string _detailer;
    private readonly string _detailerId;
    private readonly JobStatus? _status;
    private readonly decimal _percentComplete;
    private readonly decimal _retentionPercent;
    /// <summary>
    /// Value copies of each row's fields at capture time, keyed by PriceKey; these drive the dirty
    /// checks and supply row values in Restore.
    /// </summary>
    private readonly IReadOnlyList<PriceRow> _prices;

    /// <summary>
    /// The captured row object references, so Restore can put the same instances back into the
    /// extra's table.
    /// </summary>
    private readonly IReadOnlyList<jobExtraPrice> _rows;
    private readonly string _bidId;

    private JobExtraEditorSnapshot(
        string scope,
        decimal price,
        decimal fobPrice,
        DateTime dateCreated,
        string customerOrderNumber,
        string bidNo,
        string detailer,
        string detailerId,
        JobStatus? status,
        decimal percentComplete,
        decimal retentionPercent,
        IReadOnlyList<PriceRow> prices,
        IReadOnlyList<jobExtraPrice> rows,
        string bidId)
    {
        _scope = scope;
        _price = price;
        _fobPrice = fobPrice;
        _dateCreated = dateCreated;
        _customerOrderNumber = customerOrderNumber;
        _bidNo = bidNo;
        _detailer = detailer;
        _detailerId = detailerId;
        _status = status;
        _percentComplete = percentComplete;
        _retentionPercent = retentionPercent;
        _prices = prices;
        _rows = rows;
        _bidId = bidId;
    }

    public string BidNo => _bidNo;

    /// <summary>
    /// Null strings become empty so they compare equal to draft strings, which default to empty. A
    /// null Prices list yields an empty snapshot.
    /// </summary>
    public static JobExtraEditorSnapshot Capture(jobExtra extra)
    {
        var prices = (extra.Prices ?? Enumerable.Empty<jobExtraPrice>())
            .Select(p => new PriceRow(PriceKey(p), p.RoundPrice, p.PriceType, p.price, p.IsOld))
            .ToList();

        return new JobExtraEditorSnapshot(
            extra.Scope ?? string.Empty,
            extra.Price,
            extra.FobPrice,
            extra.DateCreated,
            extra.CustomerOrderNumber ?? string.Empty,
            extra.BidNo ?? string.Empty,
            extra.Detailer ?? string.Empty,
            extra.DetailerId ?? string.Empty,
            extra.Status,
            extra.PercentComplete,
            extra.RetentionPercent,
            prices,
            (extra.Prices ?? Enumerable.Empty<jobExtraPrice>()).ToList(),
            extra.BidId);
    }

    /// <summary>True when every editable field of the draft equals this snapshot.</summary>
    public bool MatchesDraft(JobExtraEditDraft draft)
    {
        if (!string.Equals(_scope, draft.Scope, StringComparison.Ordinal))
            return false;
        if (_price != draft.Price || _fobPrice != draft.FobPrice)
            return false;
        // From turns a default DateCreated into null, so mapping null back to default lets an
        // untouched unset date compare equal.
        if (_dateCreated != (draft.DateCreated ?? default))
            return false;
        if (!string.Equals(_customerOrderNumber, draft.CustomerOrderNumber, StringComparison.Ordinal))
            return false;
        if (!string.Equals(_bidNo, draft.BidNo, StringComparison.Ordinal))
            return false;
        // Draft detailer fields can be null after From, so null is compared as empty to match the
        // snapshot's normalised value.
        if (!string.Equals(_detailer, draft.Detailer ?? string.Empty, StringComparison.Ordinal))
            return false;
        if (!string.Equals(_detailerId, draft.DetailerId ?? string.Empty, StringComparison.Ordinal))
            return false;
        if (_status != draft.Status)
            return false;
        if (_percentComplete != draft.PercentCompleteFraction)
            return false;
        if (_retentionPercent != draft.RetentionFraction)
            return false;

        return true;
    }

    /// <summary>True when the draft's price rows differ from the snapshot or a row requested a recalc.</summary>
    public bool PricesDirty(JobExtraEditDraft draft)
    {
        // A change in row count is dirty at once. Otherwise rows are compared by position, so the
        // same rows in a different order also report dirty.
        if (draft.Prices.Count != _prices.Count)
            return true;

        for (var i = 0; i < _prices.Count; i++)
        {
            var cached = _prices[i];
            var priceDraft = draft.Prices[i];
            if (!string.Equals(cached.Key, priceDraft.Key, StringComparison.Ordinal))
                return true;
            if (cached.RoundPrice != priceDraft.RoundPrice
                || cached.PriceType != priceDraft.PriceType
                || cached.Price != priceDraft.Price)
                return true;
            // A recalc request alone makes the rows dirty, even when every value matches.
            if (priceDraft.RecalcRequested)
                return true;
        }

        return false;
    }

    /// <summary>True when any editable field differs from this snapshot (used to drive Save/Cancel buttons).</summary>
    public bool IsDirty(JobExtraEditDraft draft)
        => !MatchesDraft(draft) || PricesDirty(draft);

    /// <summary>Put the extra back to the captured snapshot.</summary>
    public void Restore(jobExtra extra, IJobExtrasScreen screen)
    {
        // Scalar fields are written back, including BidId, which ApplyDraftAsync may have cleared.
        extra.Scope = _scope;
        extra.Price = _price;
        extra.FobPrice = _fobPrice;
        extra.DateCreated = _dateCreated;
        extra.CustomerOrderNumber = _customerOrderNumber;
        extra.BidNo = _bidNo;
        extra.BidId = _bidId;
        extra.Detailer = _detailer;
        extra.DetailerId = _detailerId;
        extra.Status = _status;
        extra.PercentComplete = _percentComplete;
        extra.RetentionPercent = _retentionPercent;

        // When the extra has no price table, no rows are restored.
        if (extra.Prices is not null)
        {
            jobEX.ReplacePrices(extra, _rows);
            // The restored rows are the captured instances, and RetireDepartingRowsAsync or
            // ApplyPriceDraftsAsync may already have changed their fields. Each row is therefore
            // reset from the value copy with the same key; rows with no captured key are left as
            // they are.
            foreach (var row in extra.Prices)
            {
                var cached = _prices.FirstOrDefault(p => string.Equals(p.Key, PriceKey(row), StringComparison.Ordinal));
                if (cached is null)
                    continue;

                row.RoundPrice = cached.RoundPrice;
                row.PriceType = cached.PriceType;
                row.price = cached.Price;
                row.IsOld = cached.IsOld;
            }
        }

        // A full job recalc follows so that totals reflect the restored values.
        screen.RecalcJob();
    }

    /// <summary>Commit draft values one field at a time with a single job recalc pass.</summary>
    public async Task ApplyDraftAsync(
        jobExtra extra,
        IJobExtrasScreen screen,
        JobExtraEditDraft draft,
        IReadOnlyList<jobExtraPrice>? bidRows = null)
    {
        // Counts committed scalar changes, and only a nonzero count triggers the final job recalc.
        // Price rows get per-row recalcs instead.
        var fields = 0;
        var priceListChanged = false;

        try
        {
            // Each commit passes recalcJob: false, so the job is recalculated once at the end
            // rather than after every field.
            if (CommitString(extra, screen, nameof(JobExtraEditDraft.Scope), _scope, draft.Scope,
                    v => extra.Scope = v))
                fields++;
            if (CommitDecimal(extra, screen, nameof(JobExtraEditDraft.Price), _price, draft.Price,
                    v => extra.Price = v))
                fields++;
            if (CommitDecimal(extra, screen, nameof(JobExtraEditDraft.FobPrice), _fobPrice, draft.FobPrice,
                    v => extra.FobPrice = v))
                fields++;

            // A null draft date is compared and stored as default(DateTime), matching what Capture
            // recorded for an unset date.
            var date = draft.DateCreated ?? default;
            if (_dateCreated != date)
            {
                extra.DateCreated = date;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(JobExtraEditDraft.DateCreated), recalcJob: false);
                fields++;
            }

            if (CommitString(extra, screen, nameof(JobExtraEditDraft.CustomerOrderNumber),
                    _customerOrderNumber, draft.CustomerOrderNumber, v => extra.CustomerOrderNumber = v))
                fields++;

            // Changing the bid flips the whole price list — retire the old rows first,
            // then commit the bid number without a recalc.
            if (!string.Equals(_bidNo, draft.BidNo, StringComparison.Ordinal))
            {
                // Retiring runs before the table swap, while the old rows are still on the extra.
                // When bidRows is not supplied, nothing is retired.
                if (bidRows is not null)
                    await RetireDepartingRowsAsync(extra, screen, bidRows);
                extra.BidNo = draft.BidNo;
                // A blank bid number also clears BidId, so BidId does not stay set without a bid
                // number.
                if (string.IsNullOrWhiteSpace(draft.BidNo))
                    extra.BidId = null;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(JobExtraEditDraft.BidNo), recalcJob: false);
                fields++;
                priceListChanged = true;
            }

            var detailer = draft.Detailer ?? string.Empty;
            var detailerId = draft.DetailerId ?? string.Empty;
            // Name and id are committed together under the Detailer property name when either one
            // differs.
            if (!string.Equals(_detailer, detailer, StringComparison.Ordinal) ||
                !string.Equals(_detailerId, detailerId, StringComparison.Ordinal))
            {
                extra.Detailer = detailer;
                extra.DetailerId = detailerId;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(JobExtraEditDraft.Detailer), recalcJob: false);
                fields++;
            }

            // Percent complete is committed only when the status is unchanged. When the status
            // changes, a percent edit in the draft is not applied here.
            if (_status != draft.Status)
            {
                extra.Status = draft.Status;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(JobExtraEditDraft.Status), recalcJob: false);
                fields++;
            }
            else if (_percentComplete != draft.PercentCompleteFraction)
            {
                extra.PercentComplete = draft.PercentCompleteFraction;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(jobExtra.PercentComplete), recalcJob: false);
                fields++;
            }

            if (_retentionPercent != draft.RetentionFraction)
            {
                extra.RetentionPercent = draft.RetentionFraction;
                JobExtrasEdit.CommitExtra(screen, extra, nameof(jobExtra.RetentionPercent), recalcJob: false);
                fields++;
            }

            // editedKeys must be computed before CarryPriceDrafts runs. After carrying, rows
            // missing from the snapshot would compare equal to their own draft values and drop off
            // the edited list.
            HashSet<string>? editedKeys = null;
            if (priceListChanged)
            {
                // Work out which rows were edited and carry the draft's decisions onto the
                // new bid's rows before they replace the table; the edited rows get recalcs.
                if (bidRows is not null)
                {
                    editedKeys = EditedPriceKeys(bidRows, draft);
                    CarryPriceDrafts(bidRows, draft);
                    jobEX.ReplacePrices(extra, bidRows);
                }

                // These calls run after the swap, whether or not bidRows was supplied.
                await screen.LoadBidPricesAsync(extra);
                await screen.UpdateEstimatorAsync(extra);
                screen.NotifyExtraPropertyCommitted(extra, "Prices");
            }

            // Runs even without a bid change, so type and fixed edits on existing rows are still
            // recalculated.
            await ApplyPriceDraftsAsync(extra, screen, draft, editedKeys);

            // Example: if only one row's PriceType changed, fields stays 0 and only that row's
            // RecalcJobExtraAsync runs.
            if (fields > 0)
                await screen.RecalcJobAsync();
        }
        catch
        {
            // Rollback is best effort: a failure inside Restore is logged and swallowed, so the
            // throw below propagates the original exception.
            try
            {
                Restore(extra, screen);
                extra.NewStatus = false;
                extra.NewPercentageComplete = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Job price restore failed: {ex.Message}");
            }

            throw;
        }
    }

    /// <summary>Retire the rows a bid change is about to swap out: an ACCEPTED or CREDIT row that
    /// the new bid rows carry neither by reference nor by key is set to NOTACCEPTED, un-marked as
    /// old and recalculated.</summary>
    private static async Task RetireDepartingRowsAsync(
        jobExtra extra, IJobExtrasScreen screen, IReadOnlyList<jobExtraPrice> bidRows)
    {
        if (extra.Prices is null)
            return;

        var kept = new HashSet<string>(bidRows.Select(PriceKey), StringComparer.Ordinal);
        // Iterates a copy of the row list, not extra.Prices itself, while awaiting each recalc.
        foreach (var row in extra.Prices.ToList())
        {
            // Only ACCEPTED and CREDIT rows are retired. Other types are left untouched.
            if (row.PriceType is not (ExtraPriceType.ACCEPTED or ExtraPriceType.CREDIT))
                continue;
            // A row stays if the new list holds the same object or any row with the same key.
            // Example: an ACCEPTED row keyed "A1" stays when bidRows contains a row whose
            // bidPriceId is "A1".
            if (bidRows.Any(r => ReferenceEquals(r, row)))
                continue;
            if (kept.Contains(PriceKey(row)))
                continue;

            // Set to NOTACCEPTED and recalculated individually before the table swap.
            row.PriceType = ExtraPriceType.NOTACCEPTED;
            row.IsOld = false;
            await screen.RecalcJobExtraAsync(extra, row);
        }
    }

    /// <summary>Apply per-row type/fixed edits after scope/price fields are applied.</summary>
    private async Task ApplyPriceDraftsAsync(
        jobExtra extra, IJobExtrasScreen screen, JobExtraEditDraft draft,
        HashSet<string>? carriedKeys = null)
    {
        // With no price table there is nothing to apply, and any carried keys are ignored.
        if (extra.Prices is null)
            return;

        var editedKeys = EditedPriceKeys(extra.Prices, draft);
        // Carried keys put back rows that were edited before CarryPriceDrafts made them equal to
        // the draft.
        if (carriedKeys is not null)
            editedKeys.UnionWith(carriedKeys);

        foreach (var row in extra.Prices.ToList())
        {
            var key = PriceKey(row);
            if (!editedKeys.Contains(key))
                continue;

            // Rows without a draft entry are skipped. Only RoundPrice and PriceType are written;
            // the draft's Price value is not applied to the row.
            var priceDraft = draft.FindPrice(key);
            if (priceDraft is null)
                continue;

            row.RoundPrice = priceDraft.RoundPrice;
            row.PriceType = priceDraft.PriceType;
            // Each edited row is recalculated on its own, in table order.
            await screen.RecalcJobExtraAsync(extra, row);
        }
    }

    /// <summary>Rows where the dialog's type/fixed differ from the snapshot (or from the row
    /// itself when it was not captured), or where a recalc was requested. Price-value-only
    /// edits stay off the list.</summary>
    private HashSet<string> EditedPriceKeys(
        IEnumerable<jobExtraPrice> rows, JobExtraEditDraft draft)
    {
        var edited = new HashSet<string>(StringComparer.Ordinal);
        foreach (var row in rows)
        {
            var key = PriceKey(row);
            var priceDraft = draft.FindPrice(key);
            if (priceDraft is null)
                continue;

            // A row missing from the snapshot, such as one from a new bid, uses its current values
            // as the baseline. Example: captured RoundPrice false and draft true marks the row as
            // edited. Draft Price 120 against a captured 100, with type and fixed unchanged, does
            // not.
            var cached = _prices.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.Ordinal));
            var original = cached ?? new PriceRow(key, row.RoundPrice, row.PriceType, row.price, row.IsOld);
            if (!original.RoundPrice.Equals(priceDraft.RoundPrice)
                || !Equals(original.PriceType, priceDraft.PriceType)
                || priceDraft.RecalcRequested)
            {
                edited.Add(key);
            }
        }

        return edited;
    }

    /// <summary>Copy the draft's type/fixed decisions onto the incoming bid rows, matched by
    /// key, before they replace the extra's price table.</summary>
    private static void CarryPriceDrafts(IEnumerable<jobExtraPrice> rows, JobExtraEditDraft draft)
    {
        // Rows without a matching draft key keep the values they came with.
        foreach (var row in rows)
        {
            var priceDraft = draft.FindPrice(PriceKey(row));
            if (priceDraft is null)
                continue;

            row.RoundPrice = priceDraft.RoundPrice;
            row.PriceType = priceDraft.PriceType;
        }
    }

    /// <summary>
    /// Returns true only when a value was assigned and committed. The comparison is ordinal, so a
    /// change in case alone counts as an edit.
    /// </summary>
    private static bool CommitString(
        jobExtra extra, IJobExtrasScreen screen, string property, string original, string value, Action<string> assign)
    {
        if (string.Equals(original, value, StringComparison.Ordinal))
            return false;

        assign(value);
        JobExtrasEdit.CommitExtra(screen, extra, property, recalcJob: false);
        return true;
    }

    /// <summary>
    /// Same pattern for decimals. Decimal equality ignores scale, so a change from 1.0 to 1.00 is
    /// not committed.
    /// </summary>
    private static bool CommitDecimal(
        jobExtra extra, IJobExtrasScreen screen, string property, decimal original, decimal value, Action<decimal> assign)
    {
        if (original == value)
            return false;

        assign(value);
        JobExtrasEdit.CommitExtra(screen, extra, property, recalcJob: false);
        return true;
    }

    /// <summary>
    /// Uses bidPriceId when it is non-empty, then Name, then empty. Two rows with no id and the
    /// same name share a key, and FindPrice and the key sets then resolve both to the first match.
    /// </summary>
    public static string PriceKey(jobExtraPrice price)
        => !string.IsNullOrEmpty(price.bidPriceId) ? price.bidPriceId! : price.Name ?? string.Empty;

    private sealed record PriceRow(string Key, bool RoundPrice, ExtraPriceType? PriceType, decimal Price, bool IsOld);
}

/// <summary>Editable copy of a job extra — Cancel discards, Save persists one field at a time.</summary>
public sealed class JobExtraEditDraft
{
    public string Scope { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal FobPrice { get; set; }
    public DateTime? DateCreated { get; set; }
    public string CustomerOrderNumber { get; set; } = string.Empty;
    public string BidNo { get; set; } = string.Empty;
    public string? Detailer { get; set; }
    public string? DetailerId { get; set; }
    public JobStatus? Status { get; set; }

    /// <summary>0–1 fraction stored on the extra.</summary>
    public decimal PercentCompleteFraction { get; set; }

    /// <summary>0–1 fraction stored on the extra.</summary>
    public decimal RetentionFraction { get; set; }

    public List<JobExtraPriceDraft> Prices { get; set; } = new();

    /// <summary>
    /// Mirrors Capture's normalisation, except that Detailer and DetailerId stay nullable and a
    /// default DateCreated becomes null. RecalcRequested starts false on every row.
    /// </summary>
    public static JobExtraEditDraft From(jobExtra extra) => new()
    {
        Scope = extra.Scope ?? string.Empty,
        Price = extra.Price,
        FobPrice = extra.FobPrice,
        DateCreated = extra.DateCreated == default ? null : extra.DateCreated,
        CustomerOrderNumber = extra.CustomerOrderNumber ?? string.Empty,
        BidNo = extra.BidNo ?? string.Empty,
        Detailer = extra.Detailer,
        DetailerId = extra.DetailerId,
        Status = extra.Status,
        PercentCompleteFraction = extra.PercentComplete,
        RetentionFraction = extra.RetentionPercent,
        Prices = (extra.Prices ?? Enumerable.Empty<jobExtraPrice>())
            .Select(p => new JobExtraPriceDraft
            {
                Key = JobExtraEditorSnapshot.PriceKey(p),
                RoundPrice = p.RoundPrice,
                PriceType = p.PriceType,
                Price = p.price,
            })
            .ToList(),
    };

    /// <summary>
    /// Returns the first draft with the key, or null if none matches.
    /// </summary>
    public JobExtraPriceDraft? FindPrice(string key)
        => Prices.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.Ordinal));

    /// <summary>Whole percent complete (0–100).</summary>
    public decimal PercentCompleteDisplay => PercentCompleteFraction * 100m;

    /// <summary>Whole percent retention (0–100).</summary>
    public decimal RetentionDisplay => RetentionFraction * 100m;

    public UserLink? DetailerLink
    {
        get
        {
            // Returns null only when both name and id are blank, so a detailer with only an id
            // still gets a link.
            if (string.IsNullOrWhiteSpace(Detailer) && string.IsNullOrWhiteSpace(DetailerId))
                return null;

            return new UserLink
            {
                DisplayName = Detailer ?? string.Empty,
                Id = DetailerId ?? string.Empty,
            };
        }
    }

    public void ApplyDetailer(UserLink? link)
    {
        // Clearing sets empty strings, which MatchesDraft treats as equal to a captured null or
        // empty detailer.
        if (link is null)
        {
            Detailer = string.Empty;
            DetailerId = string.Empty;
            return;
        }

        Detailer = link.DisplayName ?? string.Empty;
        DetailerId = link.Id ?? string.Empty;
    }
}

/// <summary>
/// Per-row editable state, keyed like the snapshot's rows. Key is init-only, so a draft stays tied
/// to one row key.
/// </summary>
public sealed class JobExtraPriceDraft
{
    public string Key { get; init; } = string.Empty;
    public bool RoundPrice { get; set; }
    public ExtraPriceType? PriceType { get; set; }
    public decimal Price { get; set; }

    /// <summary>Forces the row to be recalculated on save even when its type/fixed are unchanged.</summary>
    public bool RecalcRequested { get; set; }

    /// <summary>
    /// Builds the same shape as the per-row projection inside JobExtraEditDraft.From, with
    /// RecalcRequested left false.
    /// </summary>
    public static JobExtraPriceDraft From(jobExtraPrice price) => new()
    {
        Key = JobExtraEditorSnapshot.PriceKey(price),
        RoundPrice = price.RoundPrice,
        PriceType = price.PriceType,
        Price = price.price,
    };
}
