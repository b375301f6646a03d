/*
 * Sample view model that exposes an observable list of three hard-coded rows and can append a
 * placeholder row. Each row is a dataItem, whose setters go through Set so that changes are
 * reported to bindings.
 */
using System.Collections.ObjectModel;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Shell;

public class testViewModel : CardsViewModelBase
{
    public testViewModel(ILocator loc) : base(loc)
    {
        Items = new ObservableCollection<dataItem>();

        Items.Add(new dataItem { name = "Sam Rivers", size = "Large", misc = "M1", value = 1.2 });
        // No misc is given here, so this row keeps misc as an empty string.
        Items.Add(new dataItem { name = "Alex", size = "Super kung pow", value = 1.5 });
        Items.Add(new dataItem { name = "Jordan P.", size = "the mama", misc = "M7", value = 1.7 });
    }

    public ObservableCollection<dataItem> Items { get; set; }

    /// <summary>
    /// Adding to the ObservableCollection raises CollectionChanged, so any bound list shows the new
    /// row.
    /// </summary>
    public void AddItem()
    {
        Items.Add(new dataItem { name = "New Name", size = "size", misc = "M?", value = 1.0 });
    }
}

public class dataItem : PropertyChangedBase
{
    public string name
    {
        get => _name; set => Set(ref _name, value);
    }
    public string size
    {
        get => _size; set => Set(ref _size, value);
    }
    public string misc
    {
        get => _misc; set => Set(ref _misc, value);
    }
    public double value
    {
        get => _value; set => Set(ref _value, value);
    }
    /// <summary>
    /// No row built in this view model sets variable, so it stays false.
    /// </summary>
    public bool variable
    {
        get => _variable; set => Set(ref _variable, value);
    }
    private string _name = string.Empty;
    private string _size = string.Empty;
    private string _misc = string.Empty;
    private double _value = 0.0;
    private bool _variable = false;
}
