using System;

namespace Calteto.Repository
{
    public interface ICacheLeases
    {
        /// <summary>
        /// Leases are opened per owner name, and holds are queried by document type and id.
        /// </summary>
        public CacheLease Open(string owner);
        public bool IsHeld(Type documentType, string id);
        public int ReleaseRepository(IRepository repository);
        public bool IsReleased(string repositoryId);
    }
}
