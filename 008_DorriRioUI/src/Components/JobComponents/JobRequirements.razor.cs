/*
 * Backs a Blazor component listing a job's requirements, where users add them to a standard or
 * delete them. The grid's selection is kept locally. Deletion asks MudDataGridSelection which rows
 * go, removes them through the cascaded view model, then rebuilds the selection from what remains.
 * The component re-renders on each view model OnChange, subscribing at initialization and
 * unsubscribing on Dispose.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Tools;

namespace Dorririo.UI.Components.JobComponents
{
    public partial class JobRequirements(): IDisposable
    {
        /// <summary>
        /// SVG path markup whose currentColor fill makes the icon take the surrounding text colour.
        /// </summary>
        private const string ToolsIcon = "<path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" />";

        /// <summary>
        /// Must come from an ancestor's cascading value, since OnInitialized subscribes to it
        /// without a null check.
        /// </summary>
        [CascadingParameter] public required JobInfoViewModel VM { get; set; }

        private HashSet<jobRequirement> _selected= new HashSet<jobRequirement>();
        private void OnSelected(HashSet<jobRequirement> items)
        {
            _selected = items;
        }
        private Task AddToStandard() => VM.AddSelectedRequirementToStandardAsync();
        private Task AddRow(jobRequirement item) => VM.AddSelectedRequirementToStandardAsync(item);
        private void DeleteSelected()
        {

            // 1) compute deletions and pass ONLY the removed items back to the VM
            List<jobRequirement> toRemove = [.. MudDataGridSelection.ForDelete(_selected, VM.SelectedRequirement, VM.Requirements)];

            HashSet<jobRequirement> newSel;
            foreach (var jr in toRemove)
            {
                VM.RemoveJobRequirement(jr);
               
            }

            // Runs after the removals, so the remaining selection is checked against the updated
            // Requirements list.
            newSel = MudDataGridSelection.KeepRemaining(toRemove, VM.Requirements);
            _selected = newSel;
            // HashSet order is unspecified, so any remaining row may become current; with none
            // left this sets null.
            VM.SelectedRequirement = newSel.FirstOrDefault();
        }

        // crucial for dialogs & external VM changes
        protected override void OnInitialized() => VM.OnChange += OnVMChanged;

        /// <summary>
        /// InvokeAsync moves the re-render onto the renderer's context, because OnChange may be
        /// raised outside it.
        /// </summary>
        private void OnVMChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Detaching stops the view model from calling back into a disposed component.
        /// </summary>
        public void Dispose() => VM.OnChange -= OnVMChanged;

    }

}
