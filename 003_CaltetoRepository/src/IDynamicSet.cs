namespace Calteto.Repository
{
    /// <summary>
    /// A live set of documents fed by a change-set stream.
    /// </summary>
    public interface IDynamicSet<T>
    {
    }
}
