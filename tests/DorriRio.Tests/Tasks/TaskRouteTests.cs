using Dorririo.UI.Tasks;
using Dorririo.UI.ViewModels;

namespace DorriRio.Tests.Tasks;

/// <summary>
/// The three task menu items open one task page; it picks its list by the tab's route (the desktop's
/// hybrid tab starts at its feature key).
/// </summary>
public class TaskRouteTests
{
    [Fact]
    public void My_tasks_and_follow_up_routes_pick_their_own_lists_and_any_other_the_task_manager()
    {
        Assert.Equal(typeof(MyTaskManagerViewModel), TaskPageViewModel.ViewModelType("tasks/my"));
        Assert.Equal(typeof(FollowupTasksViewModel), TaskPageViewModel.ViewModelType("tasks/followup?x=1"));
        Assert.Equal(typeof(TaskManagerViewModel), TaskPageViewModel.ViewModelType("tasks"));
        Assert.Equal(typeof(TaskManagerViewModel), TaskPageViewModel.ViewModelType("tasks/mything"));
    }
}
