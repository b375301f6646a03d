/*
 * Shows the task tab of a bids view model inside a bid page. The view model arrives as a cascading
 * parameter and is copied into VM. The component registers ObservePath on VM.TaskVM and, for each
 * non-null task view model it receives, passes that model's Tasks collection to Observe. It
 * renders either a placeholder text or the TasksPage component bound to that task view model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor.Bids
{
    public class BidTasksPanel : ViewModelComponentBase<DorriRio.Bids.BidsViewModel>
    {
        [CascadingParameter]
        public DorriRio.Bids.BidsViewModel CascadedVm { get; set; }

        private DorriRio.Tasks.TaskTabViewModel TasksVM => VM?.TaskVM;

        protected override void OnParametersSet()
        {
            // VM is assigned before base.OnParametersSet, so the base runs with the view model
            // cascaded for this render.
            VM = CascadedVm;
            base.OnParametersSet();
        }

        protected override void OnViewModelChanged()
        {
            // A null VM has no TaskVM path to observe, so nothing is registered.
            if (VM == null) return;
            ObservePath(() => VM.TaskVM, (DorriRio.Tasks.TaskTabViewModel tasks) =>
            {
                // The callback can receive null while TaskVM is unset. Only a non-null task view
                // model has its Tasks collection passed to Observe.
                if (tasks != null)
                    Observe(tasks.Tasks, true);
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // TasksVM is null both when VM is null and when VM.TaskVM is null. Either case shows
            // the placeholder and returns before the tasks markup.
            if (TasksVM == null)
            {
                __builder.OpenComponent<MudText>(0);
                __builder.AddComponentParameter(1, "Typo", Typo.body2);
                __builder.AddComponentParameter(2, "Class", "pa-4");
                __builder.AddAttribute(3, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
                {
                    __builder2.AddContent(4, "Tasks are not loaded yet.");
                }));
                __builder.CloseComponent();
                return;
            }

            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "tasks-hybrid-root");
            __builder.OpenComponent<TasksPage>(7);
            __builder.AddComponentParameter(8, "VM", TasksVM);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
