/*
 * Extension methods for a schedule-of-values tree. They find or create the jobSOV for a job price,
 * list SOV children through filtered DynamicData caches, delete subtrees, and recompute percent
 * complete from status. A status set on a node is copied down to its children. Percent complete
 * recomputed on a node is pushed up through its parents to the jobExtra and the job. A percentage
 * set on a jobExtra is pushed down only to children in AUTO status. Child queries catch
 * exceptions, send them to the error service and return an empty set or stream instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using DynamicData.Binding;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents;

public static class sovEX
{
  /// <summary>
  /// Resolves the SOV in order: the stored sovId from the cache, then a cache query by jobPriceId,
  /// then a new document. Any found or created SOV is stored against the extra. If the stored id no
  /// longer resolves, the stale id is cleared and the method retries itself.
  /// </summary>
  public static jobSOV SOV( this IJobExtra ex, ILocator loc )
  {
    jobSOV? sov;
    if( !ex.sovId!.IsEmpty() )
    {
      sov = loc.CacheItem<jobSOV>( ex.sovId );
      if( sov is null )
      {
        ex.sovId = null;
        return ex.SOV( loc );
      }

      ex.StoreDocument( sov, loc );
    }
    else
    {
      // Recovers an SOV that exists but is not linked by id, matching on the extra's own Id.
      sov = ex.CacheQuery<jobSOV>( j => j.jobPriceId == ex.Id, loc ).FirstOrDefault();

      if( sov is not null )
      {
        ex.StoreDocument( sov, loc );
      }
    }

    if( sov is null )
    {
      // For example, Number 7 gives the name "SOV 7". Links are set both ways before StoreNew: the
      // SOV points at the job and the price, and the extra records the new sovId.
      sov = new();
      sov.SetAsNew();
      sov.SOVName = "SOV " + ex.Number;
      sov.jobId = ex.jobId;
      sov.jobPriceId = ex.Id;
      ex.sovId = sov.Id;
      ex.parentId = ex.jobId;
      ex.StoreNew( sov, loc );
    }

    // Back-fills parentId for an SOV that has none, so child queries filtered on parentId can find
    // it under the job.
    if( sov.parentId.IsEmpty() )
    {
      sov.parentId = ex.jobId;
    }

    return sov;
  }

  /// <summary>
  /// Repository overload that follows the same steps as the locator version, using Item and Query
  /// instead of the cache calls.
  /// </summary>
  public static jobSOV SOV( this IJobExtra ex, IRepository rep )
  {
    jobSOV? sov;
    if( !ex.sovId!.IsEmpty() )
    {
      sov = rep.Item<jobSOV>( ex.sovId );
      if( sov is null )
      {
        ex.sovId = null;
        return ex.SOV( rep );
      }

      ex.StoreDocument( sov, rep );
    }
    else
    {
      sov = rep.Query<jobSOV>( j => j.jobPriceId == ex.Id ).FirstOrDefault();

      if( sov is not null )
      {
        ex.StoreDocument( sov, rep );
      }
    }

    if( sov is null )
    {
      sov = new();
      sov.SetAsNew();
      sov.SOVName = "SOV " + ex.Number;
      sov.jobId = ex.jobId;
      sov.jobPriceId = ex.Id;
      ex.sovId = sov.Id;
      ex.parentId = ex.jobId;
      ex.StoreNew( sov, rep );
    }

    if( sov is not null && sov.parentId.IsEmpty() )
    {
      sov.parentId = ex.jobId;
    }

    return sov;
  }

  /// <summary>
  /// Dispatches on the calculation's kind. Groups recompute their totals and parts recompute their
  /// quantity; any other ICalculation is left unchanged.
  /// </summary>
  public static async Task UpdateQuantity( this ICalculation b, ILocator loc )
  {
    if( b is IBaseGroup g )
    {
      await g.UpdateTotalQuan( loc );
    }
    else if( b is IBasePart part )
    {
      await part.RecalculateQuan( loc );
    }
  }

  /* This function recalculates the quantity of the part.  The parent(s) quantities are not updated.
     That requires a call to the part's parent's UpdateTotalQuan() */
  public static async Task RecalculateQuan( this IBasePart p, ILocator loc )
  {
    // Skipped while the part is deserializing. Otherwise the part's own quanPer is fed back
    // through UpdateQuan.
    if( !p.IsDeserializing )
    {
      await p.UpdateQuan( p.quanPer, loc );
    }
  }

  public static sovPrice? GetSOVPrice( this IBidPrice bp, ILocator loc )
  {
    // Returns the first sovPrice whose bidItemId equals this bid price's Id, or null if there is
    // none.
    return loc.CacheQuery<sovPrice>( s => s.bidItemId == bp.Id ).FirstOrDefault();
  }

  public static sovPrice? GetSOVPrice( this IJobExtraPrice bp, IRepository loc ) => bp.GetSOVPrice( loc.Locator );

  /// <summary>
  /// Matches on both the bid price id and the parent jobExtra's sovId, so the same bid item under
  /// different SOVs is kept apart. Returns null when the parent document is not a jobExtra.
  /// </summary>
  public static sovPrice? GetSOVPrice( this IJobExtraPrice bp, ILocator loc )
  {
    jobExtra? e = bp.GetJobPrice();
    if( e is not null )
    {
      return loc.CacheQuery<sovPrice>( s => s.bidItemId == bp.bidPriceId && s.sovId == e.sovId ).FirstOrDefault();
    }

    return null;
  }

  /// <summary>
  /// Deletes depth-first: every child subtree is removed before the item itself.
  /// </summary>
  public static void DeleteSOVTree( this ISOV? item, ILocator loc )
  {
    if( item == null )
    {
      return;
    }

    using( DocumentSet<ISOV> set = item.SOVChildren( loc ) )
    {
      // ToList takes a snapshot, because deleting children changes the live filtered set while it
      // is being enumerated.
      foreach( ISOV i in set.ToList() )
      {
        i.DeleteSOVTree( loc );
      }

      // Switches on the concrete type so each document type's Delete is called. A type not listed
      // here keeps the item itself, though its children are still deleted.
      switch( item )
      {
        case sovPrice p:
          p.Delete( loc );
          break;

        case sovGroup g:
          g.Delete( loc );
          break;

        case sovPart p:
          p.Delete( loc );
          break;

        case sovLink l:
          l.Delete( loc );
          break;

        case sovNest n:
          n.Delete( loc );
          break;

        case jobSOV j:
          j.Delete( loc );
          break;
      }
    }
  }

  public static jobExtra? GetJobPrice( this IJobExtraPrice bp ) => bp.GetParentDoc() as jobExtra;

  public static bidPrice GetBidPrice( this IJobExtraPrice bp, ILocator loc ) =>
      bp.CacheQuery<bidPrice>( s => s.Id == bp.bidPriceId, loc ).FirstOrDefault()!;

  public static jobExtra? JobPrice( this IJobSOV p, ILocator loc ) => loc.CacheItem<jobExtra>( p.jobPriceId! );

  /// <summary>
  /// An AUTO status stops the cascade. Any other status is copied to every child, each child's
  /// percentage is reset from that status, and the recursion continues. Because each child now
  /// carries the same non-AUTO status, the whole subtree is visited.
  /// </summary>
  public static void UpdateChildrenStatus( this ISOV sov, ILocator loc )
  {
    if( sov.Status == SOVStatus.AUTO )
    {
      return;
    }

    DocumentSet<ISOV> set = sov.SOVChildren( loc );
    foreach( ISOV c in set )
    {
      c.Status = sov.Status;
      c.ResetPercentageComplete( loc );
      c.UpdateChildrenStatus( loc );
    }

    set.Dispose();
  }

  /// <summary>
  /// Recomputes this node's percentage first. The parent is then set to AUTO so its percentage is
  /// derived from its children when the change is pushed up.
  /// </summary>
  public static void UpdatePercentageComplete( this ISOV sov, ILocator loc )
  {
    sov.ResetPercentageComplete( loc );

    ISOV? p = sov.Parent( loc ) as ISOV;
    if( p is not null )
    {
      p.Status = SOVStatus.AUTO;
    }

    sov.PushPercentageCompleteUp( loc );
  }

  /// <summary>
  /// Gets or creates the SOV, applies the extra's status to it and its subtree, and copies the
  /// resulting PercentComplete back onto the extra. NewStatus is then cleared.
  /// </summary>
  public static void UpdatePercentageComplete( this IJobExtra ex, ILocator loc )
  {
    jobSOV? s = ex.SOV( loc );

    if( s is not null )
    {
      SOVStatus status = ex.ConvertStatus();

      s.Status = status;
      s.UpdatePercentageComplete( loc );
      s.UpdateChildrenStatus( loc );

      ex.PercentComplete = s.PercentComplete;
      ex.NewStatus = false;
    }
  }

  /// <summary>
  /// Last step of the upward push. The SOV's status is converted back to a job status on the
  /// jobExtra; for example, GALVPAINT becomes FABRICATE. The percentage is copied over, and the
  /// owning job refreshes its own status and percent.
  /// </summary>
  public static void PushPercentageCompleteUp( this IJobSOV s, ILocator loc )
  {
    if( s is null )
    {
      return;
    }

    IJobSOV c = s;
    jobExtra? je = c.JobPrice( loc );
    if( je is not null )
    {
      JobStatus? status = s.Status.ConvertStatus();
      je.Status = status;

      je.PercentComplete = c.PercentComplete;

      job? j = je.Job( loc );
      if( j is not null )
      {
        j.RefreshStatusPercent( loc );
      }
    }
  }

  /// <summary>
  /// Weighted average over the ISOV calculation children. For example, children at 0.5 of 100 and
  /// 1.0 of 300 give 350 / 400 = 0.875. A zero own Total gives 0, and a missing Calculation leaves
  /// the value untouched.
  /// </summary>
  private static void RefreshPercentComplete( this ISOV j, ILocator loc )
  {
    if( j?.Calculation is null )
    {
      return;
    }

    using( DocumentSet<ICalculation> set = j.CalcChildren( loc ) )
    {
      decimal add = set.OfType<ISOV>().Select( c => c.PercentComplete * c.Calculation.Total ).Sum();

      if( j.Calculation.Total != .0M )
      {
        j.PercentComplete = add / j.Calculation.Total;
        return;
      }

      j.PercentComplete = .0M;
    }
  }

  /// <summary>
  /// Walks up one parent at a time, refreshing each parent from its children. When it reaches an
  /// IJobSOV, that node hands off to the jobExtra update.
  /// </summary>
  public static void PushPercentageCompleteUp( this ISOV s, ILocator loc )
  {
    if( s is IJobSOV j )
    {
      j.PushPercentageCompleteUp( loc );
    }
    else if( s is not null )
    {
      ISOV c = s;
      ISOV? p = c.Parent( loc ) as ISOV;

      if( p is not null )
      {
        p.RefreshPercentComplete( loc );
        p.PushPercentageCompleteUp( loc );
      }
    }
  }

  /// <summary>
  /// Copies the percentage only to AUTO children and recurses into them. Children with an explicit
  /// status keep their value, and their subtrees are not visited.
  /// </summary>
  public static void PushPercentageCompleteDown( this ISOV s, ILocator loc )
  {
    if( s is not null )
    {
      ISOV c = s;
      using( DocumentSet<ICalculation> d = c.CalcChildren( loc ) )
      {
        foreach( ICalculation b in d )
        {
          if( b is ISOV sov && sov.Status == SOVStatus.AUTO )
          {
            sov.PercentComplete = s.PercentComplete;
            sov.PushPercentageCompleteDown( loc );
          }
        }
      }
    }
  }

  /// <summary>
  /// Starts the downward push at the extra's SOV, which is created if it does not exist yet.
  /// </summary>
  public static void PushPercentageCompleteDown( this IJobExtra s, ILocator loc )
  {
    if( s is not null )
    {
      jobSOV? e = s.SOV( loc );

      if( e is not null )
      {
        e.PercentComplete = s.PercentComplete;
        e.PushPercentageCompleteDown( loc );
      }
    }
  }

  /// <summary>
  /// A null job maps to AUTO.
  /// </summary>
  public static SOVStatus ConvertStatus( this IJob s ) =>
      s is not null ? s.Status.ConvertStatus() : SOVStatus.AUTO;

  public static SOVStatus ConvertStatus( this IJobExtra s ) =>
      s is not null ? s.Status.ConvertStatus() : SOVStatus.AUTO;

  /// <summary>
  /// Job statuses with no SOV counterpart, such as NEW, BIDDING or PARTIAL, map to AUTO, as does
  /// null. So SOV NEW converts to JobStatus.NEW and back to AUTO.
  /// </summary>
  public static SOVStatus ConvertStatus( this JobStatus? s ) =>
      s switch
      {
        JobStatus.APPROVAL => SOVStatus.APPROVAL,
        JobStatus.BACK => SOVStatus.BACK,
        JobStatus.CANCELED => SOVStatus.CANCELED,
        JobStatus.COMPLETED => SOVStatus.COMPLETED,
        JobStatus.DETAIL => SOVStatus.DETAIL,
        JobStatus.FABRICATE => SOVStatus.FABRICATE,
        JobStatus.FIELD => SOVStatus.FIELD,
        JobStatus.HOLD => SOVStatus.HOLD,
        _ => SOVStatus.AUTO
      };

  /// <summary>
  /// Several SOV stages collapse into one job status. AUTO and any unlisted value become PARTIAL.
  /// </summary>
  public static JobStatus? ConvertStatus( this SOVStatus s ) =>
      s switch
      {
        SOVStatus.NEW => JobStatus.NEW,
        SOVStatus.BIDDING => JobStatus.BIDDING,
        SOVStatus.APPROVAL => JobStatus.APPROVAL,
        SOVStatus.BACK => JobStatus.BACK,

        SOVStatus.CANCELED => JobStatus.CANCELED,
        SOVStatus.COMPLETED or SOVStatus.BILLED or SOVStatus.RETENTION => JobStatus.COMPLETED,
        SOVStatus.DETAIL => JobStatus.DETAIL,
        SOVStatus.ORDER or SOVStatus.FABRICATE or SOVStatus.GALVPAINT => JobStatus.FABRICATE,
        SOVStatus.READYTOSHIP or SOVStatus.FIELD => JobStatus.FIELD,
        SOVStatus.HOLD => JobStatus.HOLD,
        _ => JobStatus.PARTIAL
      };

  /// <summary>
  /// Recomputes the stored percentage from the node's current status.
  /// </summary>
  public static void ResetPercentageComplete( this ISOV sov, ILocator loc )
  {
    sov.PercentComplete = sov.GetPercentageComplete( sov.Status, loc );
  }

  /// <summary>
  /// The order of checks matters. Finished statuses always return 1. AUTO derives the value from
  /// the children, but only when the Total is positive. Any other status uses the BidCalculation
  /// scaled by that status, divided by the Total.
  /// </summary>
  public static decimal GetPercentageComplete( this ISOV sov, SOVStatus status, ILocator loc )
  {
    if( sov is null || sov.Calculation is null )
    {
      return .0M;
    }

    if( status
        is SOVStatus.COMPLETED
        or SOVStatus.BILLED
        or SOVStatus.RETENTION )
    {
      return 1.0M;
    }

    if( status is SOVStatus.AUTO )
    {
      if( sov.Calculation.Total > decimal.Zero )
      {
        decimal children = sov.GetChildrenTotalComplete( loc );
        return children / sov.Calculation.Total;
      }

      return .0M;
    }

    if( status == SOVStatus.CANCELED )
    {
      // A cancelled node is valued by its last status that was not cancelled, so work done before
      // cancellation still counts.
      status = sov.PreviousStatusNotCancelled();
    }

    BidCalculation pc = sov.Calculation * status;

    if( sov.Calculation.Total != decimal.Zero )
    {
      return pc.Total / sov.Calculation.Total;
    }

    return .0M;
  }

  /// <summary>
  /// Sums the completed amounts of the children, not a ratio. Children in AUTO contribute their own
  /// children's sum recursively; the others contribute their calculation scaled by their status.
  /// Returns 0 when this node's SubTotal is zero.
  /// </summary>
  public static decimal GetChildrenTotalComplete( this ISOV sov, ILocator loc )
  {
    DocumentSet<ISOV> children = sov.SOVChildren( loc );

    decimal c = .0M;
    if( sov.Calculation.SubTotal == decimal.Zero )
    {
      return .0M;
    }

    foreach( ISOV i in children )
    {
      // Children with a negative Total are left out of the sum.
      if( i.Calculation.Total < 0.0M )
      {
        continue;
      }

      if( i.Status == SOVStatus.AUTO )
      {
        c += i.GetChildrenTotalComplete( loc );
      }
      else
      {
        c += ( i.Calculation * i.Status ).Total;
      }
    }

    children.Dispose();

    return c;
  }

  /// <summary>
  /// Scans the history from the most recent entry. Returns AUTO when the history is empty or every
  /// entry is CANCELED.
  /// </summary>
  public static SOVStatus PreviousStatusNotCancelled( this ISOV sov ) => sov.StatusHistory.LastOrDefault( s => s.status != SOVStatus.CANCELED )?.status ?? SOVStatus.AUTO;

  public static job? Job( this ISOV s, ILocator loc ) => s.GetCache<job>( loc ).Find( s.jobId! );

  /// <summary>
  /// Returns raw change streams rather than a DocumentSet. IJob is tested before IJobSOV, so an
  /// object implementing both gets the job's children. Parts have no children.
  /// </summary>
  public static IObservable<IChangeSet<ISOV, string>> RawChildren( this ISOV bi, ILocator loc )
  {
    try
    {
      return bi switch
      {
        null => emptyset,
        IJob j => RawGroupsAndParts( j, loc ),
        IJobSOV j => RawGroupsAndParts( j, loc ),
        ISOVPrice p => RawGroupsAndParts( p, loc ),
        ISOVGroup g => RawGroupsAndParts( g, loc ),
        ISOVPart => emptyset,
        _ => emptyset
      };
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return emptyset;
  }

  /// <summary>
  /// A single shared stream from a SourceCache that nothing ever fills. It is returned whenever no
  /// real children stream can be built.
  /// </summary>
  private static IObservable<IChangeSet<ISOV, string>> emptyset =
      new SourceCache<ISOV, string>( bi => bi.Id ).Connect();

  /// <summary>
  /// Combines groups, parts, prices and jobSOVs but not links or nests. AutoRefresh on parentId
  /// re-runs the filter when an item is moved to another parent.
  /// </summary>
  private static IObservable<IChangeSet<ISOV, string>>? RawGroupsAndParts( ISOV p, ILocator loc )
  {
    try
    {
      if( p is IDocument dbase )
      {
        IObservable<IChangeSet<ISOV, string>>? OCC = dbase.CacheCombinedSet<ISOV>( loc, typeof( sovGroup ), typeof( sovPart ), typeof( sovPrice ), typeof( jobSOV ) );

        return OCC.AutoRefresh( i => i.parentId ).Filter( bi => bi.parentId == p.Id );
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return emptyset;
  }

  /// <summary>
  /// A job's raw children are only the jobSOVs whose parentId is the job's Id.
  /// </summary>
  private static IObservable<IChangeSet<ISOV, string>>? RawGroupsAndParts( IJob p, ILocator loc )
  {
    try
    {
      if( p is IDocument dbase )
      {
        IObservable<IChangeSet<ISOV, string>>? OCC = dbase.CacheCombinedSet<ISOV>( loc, typeof( jobSOV ) );

        return OCC.AutoRefresh( i => i.parentId ).Filter( bi => bi.parentId == p.Id );
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return emptyset;
  }

  /// <summary>
  /// Groups, parts, links and nests, without prices or jobSOVs. Children for sovGroup and sovPrice
  /// both use this set.
  /// </summary>
  private static DocumentSet<ISOV> GroupsAndParts( ISOV p, ILocator loc )
  {
    try
    {
      if( p is IDocument dbase )
      {
        IObservable<IChangeSet<ISOV, string>>? OCC = dbase.CacheCombinedSet<ISOV>( loc, typeof( sovGroup ), typeof( sovPart ), typeof( sovLink ), typeof( sovNest ) );

        return OCC.AutoRefresh( i => i.parentId )
            .Filter( bi => bi.parentId == p.Id ).DocumentSet();
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOV>.Empty();
  }

  [return: NotNull]
  public static DocumentSet<ISOV> SOVChildren( this IRepository rep, ISOV p ) => p.SOVChildren( rep.Locator );

  [return: NotNull]
  public static DocumentSet<ISOV> SOVChildren( this ISOV p, ILocator loc )
  {
    try
    {
      if( p is IJob j )
      {
        return j.SOVChildren( loc );
      }

      if( p is IDocument dbase )
      {
        IObservable<IChangeSet<ISOV, string>> OCC = dbase.CacheCombinedSet<ISOV>( loc, typeof( sovGroup ), typeof( sovPart ), typeof( sovPrice ), typeof( sovLink ), typeof( sovNest ), typeof( jobSOV ) );

        return OCC
            .AutoRefresh( i => i.parentId )
            .Filter( bi => bi.parentId == p.Id )
            .DocumentSet();
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOV>.Empty();
  }

  [return: NotNull]
  public static DocumentSet<ISOV> Children( this sovGroup g, ILocator loc ) => GroupsAndParts( g, loc );

  [return: NotNull]
  public static DocumentSet<ISOV> Children( this sovPrice p, ILocator loc ) => GroupsAndParts( p, loc );

  /// <summary>
  /// A jobSOV's children are only the sovPrice documents whose parentId is its Id.
  /// </summary>
  [return: NotNull]
  public static DocumentSet<ISOV> SOVChildren( this IJobSOV p, ILocator loc )
  {
    try
    {
      if( p is IDocument t )
      {
        DocumentSet<ISOV> c = t.CacheDocumentSet<sovPrice, ISOV>( a => a.parentId == t.Id, loc );

        return c;
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOV>.Empty();
  }

  [return: NotNull]
  public static DocumentSet<ISOVVM> VMChildren( this IJobSOVVM vm )
  {
    try
    {
      if( vm is IDocumentVM t
          && vm.CacheCombinedSet<ISOV>( vm.Locator, typeof( sovGroup ), typeof( sovPart ), typeof( sovPrice ), typeof( sovLink ), typeof( sovNest ) ) is IObservable<IChangeSet<ISOV, string>> ocg )
      {
        return ocg
            .AutoRefresh( bi => bi.parentId )
            .Filter( bi => bi.parentId == vm.Id )
            .Transform( bi => t.Locator.ResolveVM( bi ) as ISOVVM )
            .DocumentSet()!;
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOVVM>.Empty();
  }

  [return: NotNull]
  public static DocumentSet<ISOVVM> VMChildren( this ISOVVM vm )
  {
    try
    {
      if( vm is IDocumentVM t
          && vm.CacheCombinedSet<ISOV>( vm.Locator, typeof( sovGroup ), typeof( sovPart ), typeof( sovPrice ), typeof( sovLink ), typeof( sovNest ) ) is IObservable<IChangeSet<ISOV, string>> ocg )
      {
        return ocg
            .AutoRefresh( bi => bi.parentId )
            .Filter( bi => bi.parentId == vm.Id )
            .Transform( bi => t.Locator.ResolveVM( bi ) as ISOVVM )
            .DocumentSet()!;
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOVVM>.Empty();
  }

  [return: NotNull]
  public static DocumentSet<jobSOV> ScheduleOfValues( this IJob j, ILocator loc )
  {
    try
    {
      if( j is IDocument t )
      {
        return t.QueryCache<jobSOV>( p => p.parentId == t.Id, loc );
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<jobSOV>.Empty();
  }

  /// <summary>
  /// Returns an empty set if the source cannot connect or the item is not a document.
  /// </summary>
  [return: NotNull]
  public static DocumentSet<ISOV> SOVChildren( this IJob p, ILocator loc )
  {
    try
    {
      if( p is IDocument t )
      {
        // Connects the jobSOV cache as ISOV items. A null stream falls back to an empty set.
        IObservable<IChangeSet<ISOV, string>>? ocg = t.CacheTransformConnect<jobSOV, ISOV>( loc );
        return ocg?.AutoRefresh( i => i.parentId ).Filter( a => a.parentId == t.Id ).DocumentSet() ?? DocumentSet<ISOV>.Empty();
      }
    }
    catch( Exception e )
    {
      _ = ErrorServiceFactory.Current.SendAsync( e );
    }

    return DocumentSet<ISOV>.Empty();
  }
}
