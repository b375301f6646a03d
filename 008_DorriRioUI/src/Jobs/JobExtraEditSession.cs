/*
 * Holds one edit of a job extra. It keeps a snapshot of the saved values and a draft the form
 * writes to. When the bid number changes, it also keeps a preview list of price rows built from
 * that bid's prices. Shown values read the draft first and fall back to the extra. Price, FOB and
 * accepted totals are summed from the rows only once rows are edited. Sessions come from Open or
 * OpenAsync, and SaveAsync makes the preview match the draft bid number before the snapshot
 * applies the draft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Tools;

namespace Dorririo.UI.Jobs;

public sealed class JobExtraEditSession
{
    /// <summary>
    /// When _bidRows is null, the extra's own prices are shown. _bidRowsFor records which bid
    /// number built the preview, and _bidLoad counts bid requests so that a late reply can be
    /// dropped.
    /// </summary>
    List<jobExtraPrice>? _bidRows;
    string? _bidRowsFor;
    int _bidLoad;

    JobExtraEditSession( jobExtra extra, IJobExtrasScreen screen, JobExtraEditorSnapshot snapshot, JobExtraEditDraft draft )
    {
        Extra = extra;
        Screen = screen;
        Snapshot = snapshot;
        Draft = draft;
    }

    public jobExtra Extra { get; }
    public IJobExtrasScreen Screen { get; }
    public JobExtraEditorSnapshot Snapshot { get; }
    public JobExtraEditDraft Draft { get; }
    public bool IsDirty => Snapshot.IsDirty( Draft );
    /// <summary>
    /// Without a preview, each read copies the extra's current prices into a new list.
    /// </summary>
    public IReadOnlyList<jobExtraPrice> Rows => _bidRows ?? PriceRows.ToList();
    public bool BidRowsChanged => _bidRows is not null;

    public async Task<bool> ChangeBidNoAsync( string? bidNo )
    {
        bidNo ??= string.Empty;
        Draft.BidNo = bidNo;
        // A newer call started during the await changes _bidLoad, so this call's result is
        // discarded at the check below and false is returned.
        int load = ++_bidLoad;
        // Going back to the saved bid number drops the preview, so the extra's own prices show
        // again.
        if( string.Equals( bidNo, Snapshot.BidNo, StringComparison.Ordinal ))
        {
            _bidRows = null;
            _bidRowsFor = null;
            return true;
        }

        // A blank bid number gives an empty price set without asking the screen.
        IReadOnlyList<bidPrice> bidRows = string.IsNullOrWhiteSpace( bidNo )
            ? Array.Empty<bidPrice>()
            : await Screen.PreviewBidPricesAsync( bidNo );
        if( load != _bidLoad ) return false;

        _bidRows = PriceRows.BidChangePrices( bidRows ?? Array.Empty<bidPrice>(), p => IsAcceptedType( ShownPriceType( p )));
        _bidRowsFor = bidNo;
        return true;
    }

    public static JobExtraEditSession Open( jobExtra extra, IJobExtrasScreen screen )
    {
        return new JobExtraEditSession( extra, screen, JobExtraEditorSnapshot.Capture( extra ), JobExtraEditDraft.From( extra ));
    }

    /// <summary>
    /// The bid prices load before the snapshot and draft are taken, so both see the loaded prices.
    /// </summary>
    public static async Task<JobExtraEditSession> OpenAsync( jobExtra extra, IJobExtrasScreen screen )
    {
        await screen.LoadBidPricesAsync( extra );
        return Open( extra, screen );
    }

    /// <summary>
    /// A changed status recomputes percent complete from the screen and overrides any typed
    /// percent. Otherwise the typed percent is copied only when it differs.
    /// </summary>
    public void KeepTypedFields( JobExtraEditDraft typed )
    {
        Draft.Scope = typed.Scope;
        Draft.DateCreated = typed.DateCreated;
        Draft.BidNo = typed.BidNo;
        Draft.CustomerOrderNumber = typed.CustomerOrderNumber;
        Draft.Detailer = typed.Detailer;
        Draft.DetailerId = typed.DetailerId;
        Draft.RetentionFraction = typed.RetentionFraction;
        if( Draft.Status != typed.Status )
        {
            Draft.Status = typed.Status;
            Draft.PercentCompleteFraction = Screen.PreviewStatusPercent( Extra, typed.Status );
        }
        else if( Draft.PercentCompleteFraction != typed.PercentCompleteFraction ) Draft.PercentCompleteFraction = typed.PercentCompleteFraction;
    }

    public void ChangeStatus( JobStatus? status )
    {
        if( Draft.Status == status ) return;
        Draft.Status = status;
        Draft.PercentCompleteFraction = Screen.PreviewStatusPercent( Extra, status );
    }

    /// <summary>
    /// A draft row is added only when the value differs from the saved price. A row that already
    /// exists is updated even when it is set back to the saved value.
    /// </summary>
    public void SetRound( jobExtraPrice price, bool value )
    {
        JobExtraPriceDraft? row = Draft.FindPrice( Key( price ));
        if( row is null )
        {
            if( price.RoundPrice == value ) return;
            row = AddRow( price );
        }
        row.RoundPrice = value;
    }

    public void SetPriceType( jobExtraPrice price, ExtraPriceType? value )
    {
        JobExtraPriceDraft? row = Draft.FindPrice( Key( price ));
        if( row is null )
        {
            if( price.PriceType == value ) return;
            row = AddRow( price );
        }
        row.PriceType = value;
    }

    /// <summary>
    /// A recalc request always creates a draft row if none exists.
    /// </summary>
    public void RequestPriceRecalc( jobExtraPrice price )
    {
        JobExtraPriceDraft row = Draft.FindPrice( Key( price )) ?? AddRow( price );
        row.RecalcRequested = true;
    }

    public bool ShownRound( jobExtraPrice price ) => Draft.FindPrice( Key( price ))?.RoundPrice ?? price.RoundPrice;
    public ExtraPriceType? ShownPriceType( jobExtraPrice price )
    {
        JobExtraPriceDraft? row = Draft.FindPrice( Key( price ));
        return row is null ? price.PriceType : row.PriceType;
    }

    /// <summary>
    /// The draft's round flag is used, so toggling it changes the shown total before saving.
    /// </summary>
    public decimal ShownTotal( jobExtraPrice price )
    {
        decimal amount = price.price;
        return ShownRound( price ) ? amount.RoundTo( 0 ) : amount.RoundTo( 2 );
    }

    /// <summary>
    /// Rows count as edited once a preview exists, or when any row's shown type or round flag
    /// differs from its saved value.
    /// </summary>
    public bool PriceRowsEdited => _bidRows is not null || PriceRows.Any( p => ShownPriceType( p ) != p.PriceType || ShownRound( p ) != p.RoundPrice );
    public decimal ShownPrice => PriceRowsEdited ? PriceRows.Sum( p => jobEX.PriceTypeAmount( ShownPriceType( p ), ShownTotal( p ))) : Draft.Price;
    /// <summary>
    /// A row with no calculation or no FOB data adds 0.
    /// </summary>
    public decimal ShownFobPrice => PriceRowsEdited ? PriceRows.Sum( p => jobEX.PriceTypeAmount( ShownPriceType( p ), p.Calculation?.Fob?.FobTotal ?? 0 )) : Draft.FobPrice;
    public bool ShownAccepted => PriceRowsEdited ? PriceRows.Any( p => IsAcceptedType( ShownPriceType( p ))) : Extra.Accepted;

    /// <summary>
    /// The fallback order is the preview, then the extra's prices, then an empty set when the extra
    /// has none.
    /// </summary>
    IEnumerable<jobExtraPrice> PriceRows => _bidRows ?? Extra.Prices ?? Enumerable.Empty<jobExtraPrice>();

    /// <summary>
    /// CREDIT counts as accepted as well as ACCEPTED.
    /// </summary>
    static bool IsAcceptedType( ExtraPriceType? type ) => type is ExtraPriceType.ACCEPTED or ExtraPriceType.CREDIT;

    public async Task SaveAsync()
    {
        bool bidChanged = !string.Equals( Draft.BidNo, Snapshot.BidNo, StringComparison.Ordinal );
        // The bid number can change through KeepTypedFields without a preview, or a preview can
        // belong to another number, so the rows are reloaded for the draft's number first.
        if( bidChanged && ( _bidRows is null || !string.Equals( _bidRowsFor, Draft.BidNo, StringComparison.Ordinal )))
        {
            await ChangeBidNoAsync( Draft.BidNo );
        }

        // Preview rows are handed over only when the bid number differs from the snapshot;
        // otherwise null is passed.
        await Snapshot.ApplyDraftAsync( Extra, Screen, Draft, bidChanged ? _bidRows : null );
    }

    public void Discard()
    {
        // Draft only.
    }

    static string Key( jobExtraPrice price ) => JobExtraEditorSnapshot.PriceKey( price );

    JobExtraPriceDraft AddRow( jobExtraPrice price )
    {
        // The new draft row starts as a copy of the saved price, so only the field set afterwards
        // differs.
        JobExtraPriceDraft row = JobExtraPriceDraft.From( price );
        Draft.Prices.Add( row );
        return row;
    }
}
