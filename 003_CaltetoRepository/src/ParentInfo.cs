/*
 * Holds a parent document, the name of the property that links to it, and an optional property to
 * watch, which defaults to null.
 */
namespace Calteto.Repository;

public class ParentInfo
{
    public ParentInfo(IDocument parent, string prop, string watchprop = null)
    {
        Parent = parent;
        Property = prop;
        WatchProperty = watchprop;
    }

    public IDocument Parent { get; set; }
    public string Property { get; set; }
    public string WatchProperty { get; set; }
}
