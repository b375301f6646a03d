/*
 * Renders the work scopes of a job as a toolbar over a data grid, building the render tree in code
 * rather than from markup. It reads a cascaded job view model and that model's scope view model,
 * subscribes to both change events in OnInitialized, drops the subscriptions in Dispose, and
 * re-renders on each event. The find, new and renumber buttons hand off to the scope view model,
 * while delete is worked out here from the grid's checked rows and its current row. The current
 * row is stored in the scope view model; the checked rows live in a local set that the grid
 * reports back.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents
{
    public class JobScope : ComponentBase, IDisposable
    {
        /// <summary>
        /// SVG path markup handed to MudIconButton as its Icon value; each of the four constants
        /// reaches the toolbar only through AddIconButton.
        /// </summary>
        const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
        const string NumberedListIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2 17h2v.5H3v1h1v.5H2v1h3v-4H2v1zm1-9h1V4H2v1h1v3zm-1 3h1.8L2 13.1v.9h3v-1H3.2L5 10.9V10H2v1zm5-6v2h14V5H7zm0 14h14v-2H7v2zm0-6h14v-2H7v2z\"/>";

        /// <summary>
        /// Comes from an ancestor's cascading value and is dereferenced in OnInitialized, so this
        /// component must sit below a provider of JobInfoViewModel.
        /// </summary>
        [CascadingParameter] public required JobInfoViewModel VM { get; set; }

        /// <summary>
        /// Read through VM on every access rather than cached, so it always resolves to whatever
        /// Scope the job view model holds at that moment.
        /// </summary>
        private JobScopeViewModel ScopeVM => VM.Scope;


        /// <summary>
        /// Rows checked in the grid, kept apart from ScopeVM.SelectedScope, which is the single
        /// current row; the grid callback and DeleteScope replace the whole set rather than editing
        /// it.
        /// </summary>
        HashSet<WorkScope> _selectedScopes = new();

        void OnScopesSelected( HashSet<WorkScope> items ) => 
            _selectedScopes = items;

        protected override void OnInitialized()
        {
            // Both subscriptions are undone in Dispose, so the view models stop calling into this
            // component once it is gone.
            VM.OnChange += OnVMChanged;

            ScopeVM.OnChange += OnScopeChanged;
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, because the view model
        /// may raise OnChange outside the render context; the returned task is not awaited.
        /// </summary>
        private void OnVMChanged() => InvokeAsync( StateHasChanged );

        void OnScopeChanged() => InvokeAsync( StateHasChanged );

        async Task FindScopes() => 
            await ScopeVM.FindScopesAsync();

        async Task NewScope() =>
            await ScopeVM.NewScopeAsync();

        /// <summary>
        /// The view model can delete only its SelectedScope, so each target is made current in turn
        /// before DeleteSelectedScope runs.
        /// </summary>
        void DeleteScope()
        {
            // ForDelete picks the targets from the checked set, the current row and the list;
            // ToList takes a snapshot so the loop does not enumerate a sequence that the deletions
            // may change.
            List<WorkScope> toDelete = MudDataGridSelection.ForDelete(
                _selectedScopes,
                ScopeVM.SelectedScope,
                ScopeVM.Scopes ).ToList();

            foreach( var s in toDelete )
            {
                ScopeVM.SelectedScope = s;
                ScopeVM.DeleteSelectedScope();
            }

            // The checked set is rebuilt from what KeepRemaining returns, and the current row
            // moves to its first entry, or to null when nothing is left, which disables Delete on
            // the next render.
            var remaining = MudDataGridSelection.KeepRemaining( toDelete, ScopeVM.Scopes );
            _selectedScopes = remaining;
            ScopeVM.SelectedScope = remaining.FirstOrDefault();
        }

        async Task RenumberScopes() =>
            await ScopeVM.RenumberScopesAsync();

        public void Dispose()
        {
            VM.OnChange -= OnVMChanged;
            ScopeVM.OnChange -= OnScopeChanged;
        }

        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            // Sequence numbers must stay fixed for each call site so Blazor's diff can match
            // frames between renders; the toolbar (3-5), progress bar (10-12) and grid (20-27)
            // share one ChildContent fragment, so their ranges are kept apart.
            builder.OpenComponent<MudStack>( 0 );
            builder.AddComponentParameter( 1, "Class", "pa-2" );
            builder.AddAttribute( 2, "ChildContent", (RenderFragment)( content =>
            {
                RenderToolbar( content );

                // The progress bar exists only while the scope view model reports it is busy, and
                // it appears or disappears when OnChange triggers a redraw.
                if( ScopeVM.IsBusy )
                {
                    content.OpenComponent<MudProgressLinear>( 10 );
                    content.AddComponentParameter( 11, "Indeterminate", true );
                    content.AddComponentParameter( 12, "Class", "mb-2" );
                    content.CloseComponent();
                }

                RenderGrid( content );
            } ) );
            builder.CloseComponent();
        }

        void RenderToolbar( RenderTreeBuilder builder )
        {
            builder.OpenComponent<MudToolBar>( 3 );
            builder.AddComponentParameter( 4, "Dense", true );
            builder.AddAttribute( 5, "ChildContent", (RenderFragment)( bar =>
            {
                AddIconButton( bar, 0, SearchIcon, "Find Scopes",
                    EventCallback.Factory.Create<MouseEventArgs>( this, FindScopes ) );
                AddIconButton( bar, 1, AddIcon, "New Scope",
                    EventCallback.Factory.Create<MouseEventArgs>( this, NewScope ) );
                // Disabled only when nothing is checked and no row is current, so one highlighted
                // row is enough to allow a delete.
                AddIconButton( bar, 2, DeleteIcon, "Delete Selected Scope",
                    EventCallback.Factory.Create<MouseEventArgs>( this, DeleteScope ),
                    _selectedScopes.Count == 0 && ScopeVM.SelectedScope == null );
                AddIconButton( bar, 3, NumberedListIcon, "Renumber Scopes",
                    EventCallback.Factory.Create<MouseEventArgs>( this, RenumberScopes ) );
            } ) );
            builder.CloseComponent();
        }

        static void AddIconButton( RenderTreeBuilder builder, int sequence, string icon, string title,
            EventCallback<MouseEventArgs> onClick, bool? disabled = null )
        {
            // OpenRegion gives each button its own sequence scope, so the inner numbers 0-4 can
            // repeat across the four calls; the caller's sequence argument is what keeps the
            // buttons apart.
            builder.OpenRegion( sequence );
            builder.OpenComponent<MudIconButton>( 0 );
            builder.AddComponentParameter( 1, "Icon", icon );
            // Disabled is sent only when a value is given, so the other three buttons keep
            // MudIconButton's default.
            if( disabled.HasValue )
            {
                builder.AddComponentParameter( 2, "Disabled", disabled.Value );
            }
            builder.AddComponentParameter( 3, "OnClick", onClick );
            builder.AddComponentParameter( 4, "Title", title );
            builder.CloseComponent();
            builder.CloseRegion();
        }

        void RenderGrid( RenderTreeBuilder builder )
        {
            builder.OpenComponent<SylanexDataGrid<WorkScope>>( 20 );
            builder.AddComponentParameter( 21, "Items", ScopeVM.Scopes );
            builder.AddComponentParameter( 22, "CurrentItem", ScopeVM.SelectedScope );
            // Callbacks created with this as the receiver re-render the component after they run,
            // which rebuilds RowClassFunc below from the new current row.
            builder.AddComponentParameter( 23, "CurrentItemChanged",
                EventCallback.Factory.Create<WorkScope>( this, s => { ScopeVM.SelectedScope = s; } ) );
            builder.AddComponentParameter( 24, "SelectedItems", _selectedScopes );
            builder.AddComponentParameter( 25, "SelectedItemsChanged",
                EventCallback.Factory.Create<HashSet<WorkScope>>( this, OnScopesSelected ) );
            // Built from the current row at render time, so the row highlight reflects the last
            // render.
            builder.AddComponentParameter( 26, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<WorkScope>( ScopeVM.SelectedScope ) );
            builder.AddAttribute( 27, "Columns", (RenderFragment)RenderColumns );
            builder.CloseComponent();
        }

        void RenderColumns( RenderTreeBuilder builder )
        {
            builder.OpenComponent<TemplateColumn<WorkScope>>( 0 );
            builder.AddComponentParameter( 1, "Title", "Number" );
            builder.AddComponentParameter( 2, "Sortable", (bool?)true );
            // Sorting and display both use JobScopeNumber with Number as the fallback, so the
            // order matches what is shown; a scope with JobScopeNumber null and Number 7 displays
            // and sorts as 7.
            builder.AddComponentParameter( 3, "SortBy", new Func<WorkScope, object>( s => s.JobScopeNumber ?? s.Number ) );
            builder.AddComponentParameter( 4, "CellTemplate", (RenderFragment<CellContext<WorkScope>>)( context => cell =>
                cell.AddContent( 0, context.Item.JobScopeNumber ?? context.Item.Number ) ) );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<WorkScope, DateTime?>>( 10 );
            builder.AddComponentParameter( 11, "Property", (Expression<Func<WorkScope, DateTime?>>)( s => s.DateStart ) );
            builder.AddComponentParameter( 12, "Title", "Start" );
            // "g" is the .NET general date with short time, formatted in the current culture.
            builder.AddComponentParameter( 13, "Format", "g" );
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<WorkScope>>( 20 );
            builder.AddComponentParameter( 21, "Title", "Glued To" );
            builder.AddComponentParameter( 22, "Sortable", (bool?)false );
            // Descriptions are joined with a comma and a space, and null or blank ones are
            // dropped: "A", "", "B" gives "A, B", and an empty Glue gives an empty cell.
            builder.AddComponentParameter( 23, "CellTemplate", (RenderFragment<CellContext<WorkScope>>)( context => cell =>
                cell.AddContent( 0, string.Join( ", ", context.Item.Glue
                    .Select( g => g.Description )
                    .Where( d => !string.IsNullOrWhiteSpace( d ) ) ) ) ) );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<WorkScope, string>>( 30 );
            builder.AddComponentParameter( 31, "Property", (Expression<Func<WorkScope, string>>)( s => s.Description ) );
            builder.AddComponentParameter( 32, "Title", "Description" );
            builder.AddComponentParameter( 33, "HeaderClass", "sylanex-col-wrap" );
            builder.AddComponentParameter( 34, "CellClass", "sylanex-col-wrap" );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<WorkScope, bool>>( 40 );
            builder.AddComponentParameter( 41, "Property", (Expression<Func<WorkScope, bool>>)( s => s.Completed ) );
            builder.AddComponentParameter( 42, "Title", "Done" );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<WorkScope, DateTime?>>( 50 );
            builder.AddComponentParameter( 51, "Property", (Expression<Func<WorkScope, DateTime?>>)( s => s.CompletedOn ) );
            builder.AddComponentParameter( 52, "Title", "Completed On" );
            builder.AddComponentParameter( 53, "Format", "g" );
            builder.AddComponentParameter( 54, "Hidden", false );
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<WorkScope>>( 60 );
            builder.AddComponentParameter( 61, "Title", "Created By" );
            builder.AddComponentParameter( 62, "Sortable", (bool?)true );
            // With no CreatedBy, both the sort key and the cell are null, so the cell stays empty.
            builder.AddComponentParameter( 63, "SortBy", new Func<WorkScope, object>( s => s.CreatedBy?.DisplayName ) );
            builder.AddComponentParameter( 64, "Hidden", false );
            builder.AddComponentParameter( 65, "CellTemplate", (RenderFragment<CellContext<WorkScope>>)( context => cell =>
                cell.AddContent( 0, context.Item.CreatedBy?.DisplayName ) ) );
            builder.CloseComponent();
        }
    }
}
