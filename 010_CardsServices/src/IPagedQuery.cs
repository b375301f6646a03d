/*
 * A query read by awaiting ExecuteNext repeatedly, one sequence per call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    public interface IPagedQuery<T>
    {
        Task<IEnumerable<T>> ExecuteNext();
    }
}
