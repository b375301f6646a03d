/*
 * Reuses employeeVM unchanged over an employee document, adding only ITemplateVM and matching
 * constructors.
 */
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;


namespace Cards.Documents
{
	public class templateVM : employeeVM, ITemplateVM
	{
		public templateVM(employee doc, ILocator loc) : base(doc, loc)
		{

		}
		[ActivatorUtilitiesConstructor]
		public templateVM(ILocator loc) : base(loc)
		{

		}
	}
}
