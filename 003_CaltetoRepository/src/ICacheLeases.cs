/*
 * Releases a repository from cache leases, returning an int result.
 */
using System;

namespace Calteto.Repository
{
    public partial interface ICacheLeases
    {
        public int ReleaseRepository(IRepository repository);
    }
}
