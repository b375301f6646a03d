/*
 * Anything that exposes a read-only string Id.
 */
namespace Calteto.Repository;

public interface IHaveId
{
    public string Id { get; }
}
