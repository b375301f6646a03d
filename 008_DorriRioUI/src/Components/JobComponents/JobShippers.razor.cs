/*
 * Shows a job's shippers in a grid under a one-button toolbar whose button asks the cascaded job
 * view model to reload them. The component re-renders whenever that view model raises OnChange,
 * subscribing in OnInitialized and unsubscribing in Dispose. The current row is kept locally in
 * _selected and only drives row highlighting, and a plain double click on a row navigates to that
 * shipper's page.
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
    public class JobShippers : ComponentBase, IDisposable
    {
        const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

        [Inject] NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Must come from an ancestor that cascades a JobInfoViewModel, because OnInitialized
        /// subscribes to it straight away.
        /// </summary>
        [CascadingParameter] public required JobInfoViewModel VM { get; set; }

        /// <summary>
        /// Current grid row, set through CurrentItemChanged; null until a row is chosen.
        /// </summary>
        shipper? _selected;

        protected override void OnInitialized() 
        {
            VM.OnChange += OnVMChanged;
        }

        /// <summary>
        /// Marshals the re-render onto the renderer's dispatcher, since the view model's event may
        /// not arrive on it.
        /// </summary>
        private void OnVMChanged() => InvokeAsync( StateHasChanged );

        Task OnRowClick( DataGridRowClickEventArgs<shipper> args )
        {
            // A click with Ctrl or Meta held counts as multi-select and never navigates.
            bool isMulti = args.MouseEventArgs.CtrlKey || args.MouseEventArgs.MetaKey;
            // Detail is the browser's click count, so 2 or more means a double click; a single
            // click only moves the current row through CurrentItemChanged.
            if( !isMulti && args.MouseEventArgs.Detail >= 2 )
            {
                OpenShipper( args.Item );
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Routes by the shipper's number; for example, number 1042 goes to /shipper/1042.
        /// </summary>
        void OpenShipper( shipper s ) =>
            Navigation.NavigateTo( $"/shipper/{s.number}" );

        public void Dispose()
        {
            VM.OnChange -= OnVMChanged;
        }

        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            builder.OpenComponent<MudStack>( 0 );
            builder.AddComponentParameter( 1, "Class", "pa-2" );
            builder.AddAttribute( 2, "ChildContent", (RenderFragment)( content =>
            {
                RenderToolbar( content );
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
                bar.OpenComponent<MudIconButton>( 0 );
                bar.AddComponentParameter( 1, "Icon", RefreshIcon );
                // Bound straight to the view model's reload; with this as receiver the component
                // re-renders once the call finishes, and any OnChange it raises also redraws.
                bar.AddComponentParameter( 2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>( this, VM.ReloadJobShippers ) );
                bar.AddComponentParameter( 3, "Title", "Reload Shippers" );
                bar.CloseComponent();
            } ) );
            builder.CloseComponent();
        }

        void RenderGrid( RenderTreeBuilder builder )
        {
            builder.OpenComponent<SylanexDataGrid<shipper>>( 10 );
            builder.AddComponentParameter( 11, "Items", VM.Shippers );
            builder.AddComponentParameter( 12, "CurrentItem", _selected );
            builder.AddComponentParameter( 13, "CurrentItemChanged",
                EventCallback.Factory.Create<shipper>( this, s => { _selected = s; } ) );
            builder.AddComponentParameter( 14, "RowClick",
                EventCallback.Factory.Create<DataGridRowClickEventArgs<shipper>>( this, OnRowClick ) );
            // Computed from _selected at render time; the CurrentItemChanged callback re-renders
            // the component, which refreshes the highlight.
            builder.AddComponentParameter( 15, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<shipper>( _selected ) );
            builder.AddAttribute( 16, "Columns", (RenderFragment)RenderColumns );
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because the columns read only the row they are given and no component state.
        /// </summary>
        static void RenderColumns( RenderTreeBuilder builder )
        {
            builder.OpenComponent<PropertyColumn<shipper, long>>( 0 );
            builder.AddComponentParameter( 1, "Property", (Expression<Func<shipper, long>>)( s => s.number ) );
            builder.AddComponentParameter( 2, "Title", "Shipper#" );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<shipper, string>>( 10 );
            builder.AddComponentParameter( 11, "Property", (Expression<Func<shipper, string>>)( s => s.customer.Name ) );
            builder.AddComponentParameter( 12, "Title", "Customer" );
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<shipper, DateTime?>>( 20 );
            builder.AddComponentParameter( 21, "Property", (Expression<Func<shipper, DateTime?>>)( s => s.date ) );
            builder.AddComponentParameter( 22, "Title", "Date" );
            // "d" is the current culture's short date pattern, so the time part is not shown.
            builder.AddComponentParameter( 23, "Format", "d" );
            builder.CloseComponent();
        }
    }
}
