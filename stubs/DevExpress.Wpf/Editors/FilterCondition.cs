// Stand-in for DevExpress.Data.Filtering.FilterCondition (DevExpress Data): how typed text matches list items.
namespace DevExpress.Data.Filtering
{
    public enum FilterCondition
    {
        Default,
        StartsWith,
        Contains,
        Like,
        Equals
    }
}
