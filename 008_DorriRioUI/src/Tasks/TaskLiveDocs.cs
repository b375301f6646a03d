using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// Task echoes must not replace the newer client snapshot: the cached copy is stored when there is one.
public static class TaskLiveDocs
{
    public static TaskItem? Store(IRepository repository, ILocator locator, TaskItem task)
    {
        // When a cached copy exists, it is stored in place of the incoming task.
        TaskItem? baseline = locator.Current.GetService<ITypeCache<TaskItem>>()?.Find(task.Id);
        // Falls back to the cached copy, then to the incoming task, when the store returns null.
        return repository.StoreItem(baseline ?? task) ?? baseline ?? task;
    }
}
