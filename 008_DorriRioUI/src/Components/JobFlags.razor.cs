/*
 * Shows a job's five boolean flags as a multi-select set of coloured, outlined chips and writes
 * chip selections back onto the cascaded job. Each time parameters are set, the flags are turned
 * into the list of selected chip values. When the chip set reports a new selection, all five flags
 * are reassigned from whether their value is in it. The render tree is built by hand, with a
 * helper that emits each chip.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

using Cards.Documents;

namespace Dorririo.UI.Components
{
    public class JobFlags : ComponentBase
    {
        private const string Billing    = nameof(Billing);
        private const string Retention  = nameof(Retention);
        private const string Detailing  = nameof(Detailing);
        /// <summary>
        /// Each constant is both a chip's label and its selection key, so the reading, writing and
        /// rendering code must all use the same constants.
        /// </summary>
        private const string FieldMeasure = "Field Measure";
        private const string Rush       = nameof(Rush);

        [CascadingParameter] public job Job { get; set; }

        // css
        [Parameter]   public string Class       {get; set;} = null;

        // model
        private IReadOnlyCollection<string> Selected    {get; set;}

        /// <summary>
        /// Reads flags straight off the cascaded Job, so a Job must be supplied. For example, with
        /// only FlagForRetention and FlagForRush set, Selected becomes {Retention, Rush}.
        /// </summary>
        protected override void OnParametersSet()
        {
            var selected = new List<string>();
            if (Job.IsFlagged)
                selected.Add(Billing);
            if (Job.FlagForRetention)
                selected.Add(Retention);
            if (Job.FlagForDetailing)
                selected.Add(Detailing);
            if (Job.FlagForFieldMeasure)
                selected.Add(FieldMeasure);
            if (Job.FlagForRush)
                selected.Add(Rush);
            Selected = selected.ToArray();
        }
        private void ValuesChanged(IReadOnlyCollection<string> args)
        {
            // Billing maps to IsFlagged rather than a FlagFor property. A flag becomes false when
            // its value is missing, so deselecting a chip clears it.
            Job.IsFlagged = args.Contains(Billing);
            Job.FlagForRetention = args.Contains(Retention);
            Job.FlagForDetailing = args.Contains(Detailing);
            Job.FlagForFieldMeasure = args.Contains(FieldMeasure);
            Job.FlagForRush = args.Contains(Rush);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", Class);
            builder.OpenComponent<MudChipSet<string>>(2);
            builder.AddComponentParameter(3, "SelectionMode", SelectionMode.MultiSelection);
            builder.AddComponentParameter(4, "CheckMark", true);
            builder.AddComponentParameter(5, "SelectedValues", Selected);
            builder.AddComponentParameter(6, "SelectedValuesChanged",
                EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, ValuesChanged));
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(chips =>
            {
                // Starts are eight apart because each chip uses seven sequence numbers. Billing
                // takes 8–14, and Retention starts at 16, so the numbers never overlap.
                AddChip(chips, 8, Color.Success, Billing);
                AddChip(chips, 16, Color.Info, Retention);
                AddChip(chips, 24, Color.Warning, Detailing);
                AddChip(chips, 32, Color.Primary, FieldMeasure);
                AddChip(chips, 40, Color.Error, Rush);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private static void AddChip(RenderTreeBuilder builder, int sequence, Color color, string value)
        {
            // Uses sequence through sequence+6, and shows the value itself as the chip text.
            builder.OpenComponent<MudChip<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Color", color);
            builder.AddComponentParameter(sequence + 2, "Class", "");
            builder.AddComponentParameter(sequence + 3, "Value", value);
            builder.AddComponentParameter(sequence + 4, "Variant", Variant.Outlined);
            builder.AddComponentParameter(sequence + 5, "ChildContent",
                (RenderFragment)(content => content.AddContent(sequence + 6, value)));
            builder.CloseComponent();
        }
    }
}
