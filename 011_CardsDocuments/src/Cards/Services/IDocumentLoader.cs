/*
 * Contract for loading one document by id as the requested type T.
 */
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
	public interface IDocumentLoader
	{
		public Task<T> LoadDocument<T>(string id);
	}
}
