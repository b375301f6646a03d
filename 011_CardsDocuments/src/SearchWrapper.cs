/*
 * Wraps one repository document so that search results of mixed kinds can be shown and sorted
 * through one set of columns. Each display property pattern-matches the wrapped object against
 * known document types and reads the matching field. Types it does not handle fall back to empty
 * text, zero, null or a fixed fallback date. SortField joins a per-type rank with either an
 * explicit SortNumber or the number text, while CompareTo orders by document Id instead.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

public class SearchWrapper : IComparable, IGlueable, IGlueTarget, IHaveId
{
  /// <summary>
  /// Assigned only in the constructor, so it is set for the wrapper's whole life.
  /// </summary>
  private TDocument? _obj;
  
  #region Properties
  
  /// <summary>
  /// The setter does nothing, so glue can only change on the wrapped document itself; documents
  /// that are not glueable report null.
  /// </summary>
  public ObservableDocumentCollection<Glue>? Glue
  {
    get => _obj is IGlueable glueable ? glueable.Glue : null;
    set { }
  }

  /// <summary>
  /// For example, a job with SortNumber 3 gives "9~03", and a purchase order with number 1234 and
  /// no SortNumber gives "5~1234". Because this is text, numbers of different lengths compare
  /// character by character, so "100" sorts before "99".
  /// </summary>
  public string SortField => $"{this.SortType}~{this.SortNumberString}";

  /// <summary>
  /// Jobs rank highest, then bids, scopes, shippers, purchase orders, work orders, departments and
  /// submittals, and any other type ranks 0. Ranks stay single digits so that the prefix compares
  /// correctly as text.
  /// </summary>
  private int SortType
  {
    get
    {
      // Cases are tested top to bottom, so an object matching several interfaces takes the first
      // rank that applies.
      switch ( _obj )
      {
        case IJob _: // job will be showed first
          return 9;
        case IBid _: // the the bids
          return 8;
        case WorkScope _: // then the work scope
          return 7;
        case jobSubmittal _: // submittals go after departments
          return 2;
        case IShipper _: // then shippers
          return 6;
        case IPurchaseOrder _: // then purchase orders
          return 5;
        case workorder _: // then work orders
          return 4;
        case CardsDepartment _: // then departments
          return 3;
      }
      return 0;
    }
  }
  
  public bool ShowTakeoff => _obj is IJob;

  public bool ShowFolder => _obj is IBid or IJob;

  public object? Item => _obj;

  public string? Id => _obj?.Id;

  /// <summary>
  /// Matches concrete classes rather than interfaces, so another IJob or IBid implementation gets
  /// an empty DocType while still getting an address and a total.
  /// </summary>
  public string DocType
  {
    get
    {
      switch ( _obj )
      {
        case job _:
          return "Job";
        case bid _:
          return "Bid";
        case purchaseorder _:
          return "Purchase Order";
        case workorder _:
          return "Work Order";
        case shipper _:
          return "Shipper";
        case CardsDepartment _:
          return "Department";
        case WorkScope _:
          return "Scope";
        case jobSubmittal _:
          return "Submittal";
        case jobExtra _:
          return "Job Extra";
        case bidPrice _:
          return "Bid Price";
        case basePrice _:
          return "Price";
        default:
          return string.Empty;
      }
    }
  }

  /// <summary>
  /// Only the five address-bearing kinds read SingleLine; departments and unknown types give empty
  /// text.
  /// </summary>
  public string Address
  {
    get
    {
      switch ( _obj )
      {
        case IJob job:
          return job.address.SingleLine;
        case IBid bid:
          return bid.address.SingleLine;
        case purchaseorder purchaseorder:
          return purchaseorder.ShipToAddress.SingleLine;
        case workorder workorder:
          return workorder.ShipToAddress.SingleLine;
        case shipper shipper:
          return shipper.ShipToAddress.SingleLine;
        case CardsDepartment _:
          return string.Empty;
        default:
          return string.Empty;
      }
    }
  }

  /// <summary>
  /// A job shows its contract amount, a bid its display price, and orders and shippers their own
  /// totals; all other types give zero.
  /// </summary>
  public decimal Total
  {
    get
    {
      switch ( _obj )
      {
        case IJob job:
          return job.ContractAmount;
        case IBid bid:
          return bid.DisplayPrice;
        case purchaseorder purchaseorder:
          return purchaseorder.Total;
        case workorder workorder:
          return workorder.Total;
        case shipper shipper:
          return shipper.Total;
        case CardsDepartment _:
          return 0.0M;
        default:
          return 0.0M;
      }
    }
  }

  public string? Contact
  {
    get
    {
      switch ( _obj )
      {
        case IJob job:
          return job.Contact?.Name;
        case IBid bid:
          return bid.Contact?.Name;
        case purchaseorder purchaseorder:
          return purchaseorder.contact?.Name;
        case workorder workorder:
          return workorder.contact?.Name;
        case shipper shipper:
          return shipper.contact?.Name;
        case CardsDepartment _:
          return null;
        default:
          return null;
      }
    }
  }

  public string Number => this.NumberText();

  /// <summary>
  /// Order and shipper numbers go through interpolation to become text. A WorkScope uses Number
  /// only when JobScopeNumber is null. A job extra joins both parts with no separator, so jobno
  /// "1050" and Number 3 give "10503".
  /// </summary>
  private string NumberText()
  {
    switch ( _obj )
    {
      case IJob job:
        return job.number;
      case IBid bid:
        return bid.number;
      case purchaseorder purchaseorder:
        return $"{purchaseorder.number}";
      case workorder workorder:
        return $"{workorder.number}";
      case shipper shipper:
        return $"{shipper.number}";
      case CardsDepartment cardsDepartment:
        return cardsDepartment.DepartmentName;
      case WorkScope workScope:
        // Prefer JobScopeNumber over Number.
        return workScope.JobScopeNumber ?? workScope.Number;
      case jobSubmittal submittal:
        return submittal.SubmittalGlueNumber();
      case jobExtra jobExtra:
        return $"{jobExtra.jobno}{jobExtra.Number}";
      case basePrice basePrice:
        return basePrice.number ?? "";
      default:
        return string.Empty;
    }
  }

  /// <summary>
  /// SortNumber is zero-padded to two digits, so 7 gives "07" and 12 stays "12"; when it is null,
  /// the Number text is used.
  /// </summary>
  private string SortNumberString => $"{(SortNumber != null ? SortNumber.Value.ToString("00") : null) ?? Number}";

  public int? SortNumber { get; set; }
  
  /// <summary>
  /// Orders, shippers, submittals and unhandled types fall back to defaultdate when unset. Jobs and
  /// bids return their date as it is, and scopes use the start date, else the creation date.
  /// </summary>
  public DateTime? Date
  {
    get
    {
      switch ( _obj )
      {
        case IJob job:
          return job.date;
        case IBid bid:
          return bid.date;
        case purchaseorder purchaseorder:
          return purchaseorder.date ?? defaultdate;
        case workorder workorder:
          return workorder.date ?? defaultdate;
        case shipper shipper:
          return shipper.date ?? defaultdate;
        case WorkScope workScope:
          return workScope.DateStart ?? workScope.DateCreated;
        case jobSubmittal submittal:
          return submittal.date ?? defaultdate;
        default:
          return defaultdate;
      }
    }
  }

  public string Description => this.DescriptionText();

  /// <summary>
  /// Orders and shippers list their job numbers separated by commas, such as "1050, 1051".
  /// </summary>
  public string ExtraInfo
  {
    get
    {
      switch ( _obj )
      {
        case IJob job:
          return job.customer?.Name;
        case IBid bid:
          return bid.customer?.Name;
        case purchaseorder purchaseorder:
          return string.Join( ", ", purchaseorder.JobNumbers );
        case workorder workorder:
          return string.Join( ", ", workorder.JobNumbers );
        case shipper shipper:
          return string.Join( ", ", shipper.JobNumbers );
        default:
          return string.Empty;
      }
    }
  }

  /// <summary>
  /// Purchase and work orders show the prospect's name, while shippers show the customer's name.
  /// </summary>
  private string DescriptionText()
  {
    switch ( _obj )
    {
      case IJob job:
        return job.name;
      case IBid bid:
        return bid.name;
      case purchaseorder purchaseorder:
        return purchaseorder.prospect?.Name;
      case workorder workorder:
        return workorder.prospect?.Name;
      case shipper shipper:
        return shipper.customer?.Name;
      case CardsDepartment cardsDepartment:
        return cardsDepartment.Description;
      case WorkScope workScope:
        return workScope.Description;
      case jobSubmittal submittal:
        return submittal.description;
      case jobExtra jobExtra:
        return jobExtra.Scope;
      case basePrice basePrice:
        return basePrice.Name ?? string.Empty;
      default:
        return string.Empty;
    }
  }

  #endregion Properties

  /// <summary>
  /// Anything that is not a TDocument, including null, throws, so every wrapper holds a document.
  /// </summary>
  public SearchWrapper( object obj ) => this._obj = obj is TDocument objToUse ? objToUse : throw new Exception( "cannot wrap null in SearchWrapper" );

  #region Methods

  /// <summary>
  /// Compares by Id only and ignores SortField. A plain IDocument is compared by its Id, and any
  /// other object counts as equal.
  /// </summary>
  public int CompareTo( object? obj )
  {
    return obj switch
    {
      SearchWrapper wrapper => _obj.Id.CompareTo( wrapper._obj.Id ),
      IDocument document => _obj.Id.CompareTo( document.Id ),
      _ => 0
    };
  }

  #endregion Methods
  
  /// <summary>
  /// Fixed fallback that Date returns for documents without a date of their own.
  /// </summary>
  readonly DateTime defaultdate = new DateTime( 1980, 1, 1 );

}
