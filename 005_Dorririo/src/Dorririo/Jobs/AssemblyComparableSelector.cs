using Calteto.UI.Tools;

namespace DorriRio.Jobs;

/// <summary>
/// Adds nothing to DefaultSortSelector; exists only as a separate type for assemblies.
/// </summary>
public class AssemblyComparableSelector : DefaultSortSelector
{
}
