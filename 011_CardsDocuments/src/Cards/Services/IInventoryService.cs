/*
 * Contract returning related inventory items for a given item, as children or as a tree.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Services
{
	public interface IInventoryService
	{
		Task<IEnumerable<inventory>> GetChildren(inventory inv);
		Task<IEnumerable<inventory>> GetTree(inventory inv);
	}
}
