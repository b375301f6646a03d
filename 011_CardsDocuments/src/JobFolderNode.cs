using Calteto.Documents;

namespace Cards.Documents;

/// <summary>
/// One listed folder in the settings JobFolderTemplate tree. Carries a name and
/// the folders listed under it. Nodes nest by listing, not by an id/parent link,
/// which keeps the template to one plain collection.
/// </summary>
public partial class JobFolderNode : SubDocument
{
    private ObservableDocumentCollection<JobFolderNode> _children;
    private string _name;

    public JobFolderNode()
    {
        _name = string.Empty;
        // The collection is owned by this node, so the nested Children trees are tracked under
        // their parent.
        _children = new ObservableDocumentCollection<JobFolderNode>(this, nameof(Children));
    }

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public ObservableDocumentCollection<JobFolderNode> Children
    {
        get => _children;
        set => SetCollection(ref _children, value);
    }
}
