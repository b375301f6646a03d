namespace Dorririo.UI.Tasks;

/// <summary>
/// Factory for a <see cref="ITaskGlueSearch"/> runner. Hosts supply the concrete type.
/// </summary>
public interface ITaskGlueSearchFactory
{
    /// <summary>
    /// Returns a new search runner on each call.
    /// </summary>
    ITaskGlueSearch Create();
}
