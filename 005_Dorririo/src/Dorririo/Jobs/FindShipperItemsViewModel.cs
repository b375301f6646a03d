/*
 * Backs the shipper-item search tab. FindShipperItems runs the search under Busy using the
 * Parameters object and replaces ShipperItems with the results. GoToShipper loads the selected
 * item's shipper into a resolved ShipperViewModel and sends an OpenTabMessage through the
 * messenger given to the constructor.
 */
using System.Collections.ObjectModel;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Cards.Material;

namespace DorriRio.Jobs;

public class FindShipperItemsViewModel : CardsViewModelBase
{
    private string _type;
    private string _size;
    private string _grade;
    private string _job;
    private string _heat;
    private string _ponumber;
    private DateRange _date;
    private ShipperService _service;
    /// <summary>
    /// Created up front so the edit controls have an object to bind to before any search runs.
    /// </summary>
    private MaterialQueryParameters _parameters = new MaterialQueryParameters();
    private ObservableCollection<shipperitem> _items;

    public FindShipperItemsViewModel(ShipperService service,TMessenger caller, ILocator loc)
        : base(loc)
    {
        _caller = caller;
        _service = service;
    }

    public override string DisplayName
    {
        get
        {
            return "Find Shipper Items";
        }

    }

    public string FindType
    {
        get { return _type; }
        set { Set(ref _type, value); }
    }

    public string FindSize
    {
        get { return _size; }
        set { Set(ref _size, value); }
    }

    public string FindGrade
    {
        get { return _grade; }
        set { Set(ref _grade, value); }
    }

    public string FindJob
    {
        get { return _job; }
        set { Set(ref _job, value); }
    }

    public string FindHeat
    {
        get { return _heat; }
        set { Set(ref _heat, value); }
    }

    public string FindPO
    {
        get { return _ponumber; }
        set { Set(ref _ponumber, value); }
    }

    public DateRange Date
    {
        get { return _date; }
        set { Set(ref _date, value); }
    }

    public MaterialQueryParameters Parameters
    {
        get { return _parameters; }
        set { Set(ref _parameters, value); }
    }

    public void FindShipperItems()
    {
        Busy(FindAsync);
    }

    private async Task FindAsync()
    {
        // Clearing first empties the grid while the query runs, so old results are not shown next
        // to a new search.
        ShipperItems = new ObservableCollection<shipperitem>();
        IEnumerable<shipperitem> items = await _service.FindShipperItems(Parameters);
        ShipperItems = new ObservableCollection<shipperitem>(items);
    }

    public ObservableCollection<shipperitem> ShipperItems
    {
        get { return _items; }
        set { Set(ref _items, value); }
    }

    public void GoToShipper()
    {
        // Only a shipperitem selection counts; any other selection, or none, leaves the method
        // doing nothing.
        var item = SelectedItem as shipperitem;
        if (item != null)
        {
            var i = item.number;
            var ship = Locator.Current.Resolve<ShipperViewModel>();
            ship.LoadShipper(i);
            var msg = new OpenTabMessage(ship);
            // With no messenger, the shipper is loaded but no tab is opened.
            _caller?.Send(msg);
        }
    }
}
