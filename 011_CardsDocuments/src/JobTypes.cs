/*
 * A synced document whose Items collection holds job types, each carrying a name.
 */
using Calteto.Tools;
using Calteto.Documents;


namespace Cards.Documents;

[SyncGroup("Jobs")]
public partial class JobTypes : TDocument
{
    private ObservableDocumentCollection<JobType> _items;
  public JobTypes()
  {
    _items = new( this, "Items" );
  }

  public ObservableDocumentCollection<JobType> Items
  {
    get => _items;
    // Assigning null stores a new empty collection in its place instead.
    set => Set( ref _items, value ?? new( this ) );
  }
}

public class JobType : SubDocument
{

  public JobType()
  {
  }
  
  
  string _name;
  public string Name
  {
    get => _name;
    set => Set( ref _name, value );
  }
}
