/*
 * Defines one grid column as a component that renders nothing itself. It holds the bound property
 * name, templates, formatting and width settings, and talks to cells, containers and the grid
 * through Rx subjects. On each parameter set it fills in default templates and registers with its
 * parent column, or with the grid when it has none, so columns can nest. Cells subscribe to its
 * streams to be activated, ended, refreshed or measured, and width changes flow back as
 * property-change notifications. Sorting and moving between columns are handed to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Calteto.Tools;
using Calteto.Repository;
using System.ComponentModel;
using System.Collections.Immutable;
using System.Collections;
using System.Reactive.Concurrency;

namespace Calteto.Blazor
{
    public class TEditColumn : ComponentBase, IEditColumn, IReactivePropertyChanged
    {
        private Subject<(object source, string prop)> _propertyChanged = new Subject<(object source, string prop)>();
        private Subject<object> _stateChangeRequest = new Subject<object>();
        private Subject<(object item, string property)> _activateRequest = new Subject<(object item, string property)>();
        private Subject<(object item, bool active)> _currentRequest = new Subject<(object item, bool active)>();
        private IList<TEditColumn> _childColumns = new List<TEditColumn>();

        public bool ShouldRender { get; set; } = true;

        [CascadingParameter]
        public TEditGrid Grid { get; set; }

        [CascadingParameter]
        public TEditColumn ParentColumn { get; set; }

        [CascadingParameter]
        public TWidthPanel Panel { get; set; }


        /// <summary>
        /// Builds the viewer span's CSS from font size and weight; BoldItalic adds both the bold
        /// and the italic class.
        /// </summary>
        public string ViewerClass => new CssBuilder()
                .AddClass("tcellviewer")
                .AddClass("tfontLarge", FontSize == CellFontSize.Large)
                .AddClass("tfontSmall", FontSize == CellFontSize.Small)
                .AddClass("tfontBold", FontWeight == CellFontType.Bold)
                .AddClass("tfontItalic", FontWeight == CellFontType.Italic)
                .AddClass("tfontBold tfontItalic", FontWeight == CellFontType.BoldItalic)
                .Build();

        [Parameter]
        public CellFontType FontWeight { get; set; } 

        [Parameter]
        public RenderFragment<ICellContext> ContentTemplate { get; set; }

        protected static RenderFragment<ICellContext> DefaultContentTemplate =
            (ICellContext ctx) => __builder =>
        {
            // The watermark appears only when ShowWatermark is set and the formatted value is null
            // or an empty string. A non-string value is never treated as empty.
            if (ctx.Column.ShowWatermark && (ctx.FormattedValue == null || ctx.FormattedValue as string == string.Empty))
            {
                __builder.OpenElement(0, "span");
                __builder.AddAttribute(1, "class", "tcellrowhover tcellviewer");
                __builder.AddContent(2, ctx.Column.Watermark);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", ctx.Column.ViewerClass);
                __builder.AddContent(5, ctx.FormattedValue);
                __builder.CloseElement();
            }
        };

        [Parameter]
        public RenderFragment<ICellContext> HeaderTemplate { get; set; }

        /// <summary>
        /// The header shows ctx.Value as text, followed by an SVG arrow that points up for
        /// Ascending and down for Descending and has no path when unsorted.
        /// </summary>
        protected static RenderFragment<ICellContext> DefaultHeaderTemplate =
            (ICellContext ctx) => __builder =>
        {
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "theadertext");
            __builder.AddContent(10, ctx.Value);
            __builder.CloseElement();
            __builder.OpenElement(12, "svg");
            __builder.AddAttribute(13, "class", "tcellsvg");
            __builder.AddContent(14, new MarkupString(ctx.SortDirection switch
            {
                ListSortDirection.Ascending => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 14l5-5 5 5z\"/>",
                ListSortDirection.Descending => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>",
                _ => "",
            }));
            __builder.CloseElement();
        };

        [Parameter]
        public RenderFragment<ICellContext> FooterTemplate { get; set; }


        [Parameter]
        public RenderFragment<ICellContext> EditTemplate { get; set; }

        /// <summary>
        /// The default editor is a TCellEditor that receives the cell's context.
        /// </summary>
        protected static RenderFragment<ICellContext> DefaultEditTemplate =
            (ICellContext ctx) => __builder =>
        {
            __builder.OpenComponent<TCellEditor>(6);
            __builder.AddComponentParameter(7, "Context", ctx);
            __builder.CloseComponent();
        };

        private string title = string.Empty;

        /// <summary>
        /// Setting Title raises PropertyChanged with the name "Title" through CallerMemberName.
        /// </summary>
        [Parameter]
        public string Title { get => title; set { title = value; SendPropertyChanged(); } }

        private string watermark = null;

        /// <summary>
        /// Falls back to the title while no watermark has been set.
        /// </summary>
        [Parameter]
        public string Watermark { get => watermark ?? title; set => watermark = value; }

        [Parameter]
        public string TextAlign { get; set; } = "left";

        [Parameter]
        public FooterType FooterType { get; set; }

        [Parameter]
        public IRenderFragmentSelector<IEditRow> ChildContentSelector { get; set; }

        [Parameter]
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// Used to parse the raw string from editor after edtitiung into
        /// a strongly typed object for assignment during commit
        /// </summary>
        [Parameter]
        public Func<object, object> FromStringFunc { get; set; }

        /// <summary>
        /// Used to convert the current object to a string for displaying in editor
        /// </summary>
        [Parameter]
        public Func<object, string> ToStringFunc { get; set; }

        [Parameter]
        public bool ShowWatermark { get; set; } = true;

        [Parameter]
        public SortType SortType { get; set; } = SortType.AlphaNumeric;

        /// <summary>
        /// Widths are clamped between 50 and 500 and start at 75.
        /// </summary>
        private double minWidth = 50, maxWidth = 500, desiredWidth = 75;

        [Parameter]
        public double MinWidth { get => minWidth; set { minWidth = value; SendPropertyChanged(); } }

        [Parameter]
        public double MaxWidth {get => maxWidth; set { maxWidth = value; SendPropertyChanged(); } }

        public IObservable<(object source, string prop)> PropertyChanged => _propertyChanged;

        protected void SendPropertyChanged([CallerMemberName] string prop = null) 
            => _propertyChanged.OnNext((this, prop));

        public double DesiredWidth
        {
            get => desiredWidth; 
            protected set {
                desiredWidth = value;
                SendPropertyChanged(); 
            }
        }

        public IObservable<object> StateChangeRequest => _stateChangeRequest;

        public ListSortDirection? SortDirection { get; set; }

        /// <summary>
        /// Publishes to this column's subscribers, then walks up the parent chain so enclosing
        /// columns refresh too. A null item addresses every row.
        /// </summary>
        public void RequestStateChange(object item = null)
        { 
            _stateChangeRequest.OnNext(item);
            ParentColumn?.RequestStateChange(item);
        }

        public IObservable<(object item, string property)> ActivateRequest => _activateRequest;

        public void RequestCellActivation(object item, string property)
        {
            // A column with children forwards the request to its first child, using that child's
            // own property and ignoring the requested one. The recursion ends at a leaf, which
            // fires only if its Property equals the request.
            if (ChildColumns.Count > 0)
            {
                var c = ChildColumns[0];
                c.RequestCellActivation(item, c.Property);
            }
            else if (Property == property) 
                _activateRequest.OnNext((item, property));
        }

        public IObservable<(object item, bool active)> CurrentRequest => _currentRequest;

        public void RequestCurrent(object item, bool active)
        {
            _currentRequest.OnNext((item, active));
        }

        /// <summary>
        /// Returns a new immutable snapshot on each call, so callers can't change the list, and
        /// later additions don't show in a snapshot already taken.
        /// </summary>
        public IReadOnlyList<TEditColumn> ChildColumns 
            => _childColumns.ToImmutableList();

        public void AddChildColumn(TEditColumn column)
        {
            // OnParametersSet runs repeatedly, so duplicates are ignored here.
            if (_childColumns.Contains(column)) return;
            _childColumns.Add(column);
        }

        /// <summary>
        /// Depth-first: this column comes first if it has a Property, then each child's property
        /// columns in order.
        /// </summary>
        public IEnumerable<TEditColumn> PropertyColumns()
        {
            if (Property != null) yield return this;
            foreach (var col in ChildColumns.SelectMany(c => c.PropertyColumns()))
                yield return col;
        }

        /// <summary>
        /// Sends active=false, which makes each editing cell of this column commit and close its
        /// editor.
        /// </summary>
        public void EndEdit(object item) => RequestCurrent(item, false);

        [Parameter]
        public string Property { get; set; }

        /// <summary>
        /// Falls back to object when the property lookup gives null.
        /// </summary>
        public Type PropertyType(object item) => item.Property(Property)?.PropertyType ?? typeof(object);

        public object GetValue(object item)
        {
            // A TCell is unwrapped to its row item before reading.
            if (item is TCell c) return GetValue(c.Item);
            return ReflectionEX.GetProperty(item, Property);
        }

        public async Task ActivateNextColumn(object item)
        {
            await Grid.ActivateNextColumn(this, item); 
        }

        public async Task ActivatePreviousColumn(object item)
        {
            await Grid.ActivatePreviousColumn(this, item);
        }

        private double _width = 75;
        public double Width 
        {
            // Clamps DesiredWidth to the range MinWidth to MaxWidth: with 50 and 500, a desired
            // 600 gives 500 and 30 gives 50.
            get => Math.Min(Math.Max(DesiredWidth, MinWidth), MaxWidth);
        }

        public bool SetWidth(double newwidth, bool force = false)
        {
            bool changed = false;
            ShouldRender = false;
            // Without force the width only grows: from 75, a request of 60 is ignored and 120 is
            // applied. Setting DesiredWidth raises a "DesiredWidth" change, and "Width" is then
            // raised explicitly for the cells and containers that listen for it.
            if (newwidth > _width | force)
            {
                _width = newwidth;
                DesiredWidth = newwidth;
                changed=true;
                SendPropertyChanged("Width");
            }
            ShouldRender = true;
            return changed;
        }

        public async Task MeasureMaxWidth()
        {
            // Nested columns delegate to the root. The root collects the elements of every row,
            // using a null item, and forces the width to the panel's measured maximum, so the
            // column can also shrink.
            if (ParentColumn != null) await ParentColumn.MeasureMaxWidth();
            else
            {
                var refs = CollectElements(null);
                SetWidth(await Panel.MaxWidths(refs), true);
            }
        }

        public Task<double> MeasureWidth(ElementReference e)
        {
            return  Panel.MeasureWidth(e);
        }

        public async Task MeasureWidth(object item)
        {
            // Measures only the containers of one item and never forces, so a single row can widen
            // the column but not narrow it.
            if (ParentColumn != null) await ParentColumn.MeasureWidth(item);
            else
            {
                var refs = CollectElements(item);
                SetWidth(await Panel.MaxWidths(refs), force:false);
            }
        }

        public void SetValue(object item, object value)
        {
            // Unwraps a CellContext or a TCell to its row item. After a successful property set,
            // only that item's cells are asked to refresh.
            if (item is CellContext ctx) SetValue(ctx.Cell.Item, value);
            else if (item is TCell c) SetValue(c.Item, value);
            else if (item.SetProperty(Property, value)) RequestStateChange(item);
        }

        internal void SetActive(object item)
        {
            Grid.SetColumnCurrent(this, item);
        }

        private Subject<(List<ElementReference> refs, object item)> _elementCollector = new();

        public IObservable<(List<ElementReference> refs, object item)> ElementCollector => _elementCollector;

        protected List<ElementReference> CollectElements(object item = null)
        {   // this generates a list of all element references in columns for a given item
            // so the panel can resize based on their widths
            // usually just use in rows, since they are associated with a single item
            // the header uses a null item, because all the items in that column's heading need to be measured
            List<ElementReference> refs = new();
            // Subject.OnNext invokes subscribers synchronously, so each subscribed container has
            // added its element before the list is returned.
            _elementCollector.OnNext((refs, item));
            return refs;
        }

        public Task Sort() 
        {
            // Toggles this column's direction and copies it to the first property column, which is
            // this column or a descendant, then lets the grid sort by it. First throws when the
            // column has no property column.
            ToggleListSortDirection();
            var prop = PropertyColumns().First();
            prop.SortDirection = SortDirection;
            return Grid.Sort(prop);
        }

        private void ToggleListSortDirection()
        {
            // The direction cycles from none to ascending, then to descending, then back to none.
            switch (SortDirection)
            {
                case null:
                    SortDirection = ListSortDirection.Ascending;
                    break;
                case ListSortDirection.Ascending:
                    SortDirection = ListSortDirection.Descending;
                    break;
                default:
                    SortDirection = null;
                    break;
            }
        }

        public void ClearSort()
        {
            SortDirection = null;
        }

        /// <summary>
        /// Renders no markup, because the column exists only for its parameters and its cascading
        /// registration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Defaults are filled only when nothing was supplied; FooterTemplate gets no default.
            if (ContentTemplate == null) ContentTemplate = DefaultContentTemplate;
            if (EditTemplate == null) EditTemplate = DefaultEditTemplate;
            if (HeaderTemplate == null) HeaderTemplate = DefaultHeaderTemplate;

            // Nested columns register with their parent and top-level columns with the grid, which
            // must then be cascaded.
            if (ParentColumn != null)
            {
                ParentColumn?.AddChildColumn(this);
            }
            else
            {
                Grid.AddColumn(this);
            }
        }

        public virtual bool NeedsCell { get; } = true;

        [Parameter]
        public CellFontSize FontSize { get; set; } = CellFontSize.Regular;

    }
}
