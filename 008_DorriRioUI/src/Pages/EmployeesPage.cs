/*
 * Shows the payroll employee list from an EmployeesViewModel and lets the user save or reload it.
 * Initialization loads the view model once. Rendering sets the page title, passes the view model
 * down as a fixed cascading value, and builds a toolbar with save, refresh and a busy spinner
 * above a panel holding a data grid. The grid shows the view model's Employees collection in three
 * sortable columns: name, email and active flag. Both toolbar handlers only forward to the view
 * model's async methods.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/payroll/employees")]
    public class EmployeesPage : InjectedViewModelComponentBase<EmployeesViewModel>
    {
        /// <summary>
        /// Blazor renders once when this method first awaits, so the grid first shows whatever
        /// Employees holds before loading finishes and is redrawn when the task completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await VM.LoadAsync();
        }

        private Task Save() => VM.SaveAsync();
        private Task Refresh() => VM.LoadAsync();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Employees")));
            builder.CloseComponent();

            builder.OpenComponent<CascadingValue<EmployeesViewModel>>(3);
            builder.AddAttribute(4, "Value", VM);
            builder.AddAttribute(5, "IsFixed", true);
            // IsFixed means descendants get the view model once through the cascade and are not
            // re-notified, which holds because VM is not replaced.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(cascade =>
            {
                cascade.OpenComponent<MudToolBar>(7);
                cascade.AddAttribute(8, "Dense", true);
                cascade.AddAttribute(9, "Style", "background-color: var(--mud-palette-surface);");
                cascade.AddAttribute(10, "ChildContent", (RenderFragment)BuildToolBar);
                cascade.CloseComponent();

                cascade.OpenComponent<MudPaper>(11);
                cascade.AddAttribute(12, "Class", "pa-4 ma-2");
                cascade.AddAttribute(13, "ChildContent", (RenderFragment)BuildContent);
                cascade.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder toolbar)
        {
            toolbar.OpenComponent<MudIconButton>(0);
            toolbar.AddAttribute(1, "Icon", Icons.Material.Filled.Save);
            // With this as the receiver, the page re-renders after SaveAsync's task ends, so busy
            // state and data changes become visible.
            toolbar.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            toolbar.AddAttribute(3, "Title", "Save");
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudIconButton>(4);
            toolbar.AddAttribute(5, "Icon", Icons.Material.Filled.Refresh);
            toolbar.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            toolbar.AddAttribute(7, "Title", "Refresh");
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(8);
            toolbar.CloseComponent();

            // The spinner is present only in renders taken while IsBusy is true.
            if (VM.IsBusy)
            {
                toolbar.OpenComponent<MudProgressCircular>(9);
                toolbar.AddAttribute(10, "Indeterminate", true);
                toolbar.AddAttribute(11, "Size", Size.Small);
                toolbar.AddAttribute(12, "Class", "mr-2");
                toolbar.CloseComponent();
            }
        }

        private void BuildContent(RenderTreeBuilder paper)
        {
            paper.OpenComponent<MudText>(0);
            paper.AddAttribute(1, "Typo", Typo.h6);
            paper.AddAttribute(2, "Class", "mb-3");
            paper.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, "Employees")));
            paper.CloseComponent();

            paper.OpenComponent<SylanexDataGrid<employee>>(5);
            // The grid receives the collection reference itself; what it shows depends on
            // VM.Employees at each render.
            paper.AddAttribute(6, "Items", VM.Employees);
            // The CSS calc leaves 180px of the viewport height for the elements above the grid.
            paper.AddAttribute(7, "Height", "calc(100vh - 180px)");
            paper.AddAttribute(8, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<PropertyColumn<employee, string>>(9);
                // AddAttribute takes an object, so the lambda must be cast to an expression tree
                // type to be given a type at all; the column gets an expression it can inspect
                // rather than a compiled delegate.
                columns.AddAttribute(10, "Property", (Expression<System.Func<employee, string>>)(x => x.Name));
                columns.AddAttribute(11, "Title", "Name");
                columns.AddAttribute(12, "Sortable", (bool?)true);
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<employee, string>>(13);
                columns.AddAttribute(14, "Property", (Expression<System.Func<employee, string>>)(x => x.Email));
                columns.AddAttribute(15, "Title", "Email");
                columns.AddAttribute(16, "Sortable", (bool?)true);
                columns.CloseComponent();

                // The value type parameter is bool here, so the property expression must return
                // bool to match PropertyColumn<employee, bool>.
                columns.OpenComponent<PropertyColumn<employee, bool>>(17);
                columns.AddAttribute(18, "Property", (Expression<System.Func<employee, bool>>)(x => x.IsActive));
                columns.AddAttribute(19, "Title", "IsActive");
                columns.AddAttribute(20, "Sortable", (bool?)true);
                columns.CloseComponent();
            }));
            paper.CloseComponent();
        }
    }
}
