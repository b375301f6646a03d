/*
 * Gives drawing its repository document kind, the class name, and a property-change hook that does
 * nothing.
 */
using Calteto.Repository;

namespace Cards.Documents
{
	public  partial class drawing :IReadonlyCheck, IAutoUpdate, IPlanNumber, IRepositoryDocument

	{
		#region IRepositoryDocument

		public string DocumentKind => nameof(drawing);
		#endregion IRepositoryDocument
		public void PropChanged(string? propertyName)
		{
		}

		
	}
}
