using Cards.Documents;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks;

/// <summary>
/// The editor tab of one work scope.
/// </summary>
public class WorkScopeViewModel : CardsViewModelBase
{
    WorkScope _scope;
    WorkScopeVM? _scopeVM;

    public WorkScopeViewModel(ILocator loc) : base(loc)
    {
    }

    /// <summary>
    /// The editor works on the instance the repository returns, not on the argument.
    /// </summary>
    public void SetScope(WorkScope scope)
    {
        _scope = Repository.StoreItem(scope);
        _scopeVM = new WorkScopeVM(_scope, Locator);
        RaisePropertyChanged(nameof(Scope));
        RaisePropertyChanged(nameof(ScopeVM));
        RaisePropertyChanged(nameof(DisplayName));
    }

    public WorkScope Scope => _scope;
    public WorkScopeVM? ScopeVM => _scopeVM;

    public override string DisplayName => _scope is null ? "Scope Edit" : $"Scope {_scope.Number}";
}

public static class WorkScopeExtensions
{
    public static async Task OpenWorkScopeEditorAsync(this IWorkScope scope, TMessenger caller)
    {
        if (scope is WorkScope ws)
            await OpenTabMessage.Send<WorkScopeViewModel>(caller, vm => { vm.SetScope(ws); return Task.CompletedTask; });
    }
}
