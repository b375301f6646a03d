/*
 * Sync view model that joins the welding procedures group, with the company id included, when it
 * registers for updates.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Welding;

public class WPSManagerViewModel : CardsSyncViewModelBase
{
    private GroupSync group;
    private WeldingFunctionService _service;

    public WPSManagerViewModel(WeldingFunctionService service) : base(service.Locator)
    {
        _service = service;
    }

    /// <summary>
    /// Leaves the group created by RegisterForUpdates, so that method must have run first.
    /// </summary>
    protected override async Task DeleteRegistrations()
    {
        await LeaveGroup(group);
    }

    protected override async Task RegisterForUpdates()
    {
        group = new GroupSync { IncludeCompanyId = true, GroupName = "WeldingProcedures" };
        await JoinGroup(group);
    }
}
