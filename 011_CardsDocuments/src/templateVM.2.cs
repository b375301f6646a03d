/*
 * Adds no members of its own; both constructors pass their arguments to employeeVM, and the class
 * is exposed as ITemplateVM.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents;

public class templateVM: employeeVM, ITemplateVM
{
    public templateVM(employee doc, ILocator loc) : base(doc, loc)
    {
    }

    /// <summary>
    /// The attribute tells ActivatorUtilities to use this constructor, which needs only an
    /// ILocator, when creating the class.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public templateVM(ILocator loc) : base(loc)
    {
    }
}
