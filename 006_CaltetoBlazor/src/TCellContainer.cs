/*
 * Wraps a cell's content in a focusable span whose width follows its column and whose style marks
 * it as header, read-only or editable. It subscribes to the column's element-collector,
 * state-change and property-change streams. Through these the column can gather the span's element
 * reference for width measurement and ask it to re-render. Subscriptions are renewed on each
 * parameter set and released on Dispose. With no Column none are made, and the width defaults to
 * 75 pixels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor.Utilities;
using System;
using System.Collections.Generic;
using Calteto.Blazor.Tools;

namespace Calteto.Blazor 
{
    public class TCellContainer : ComponentBase, IDisposable
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [CascadingParameter]
        public IViewRow Row { get; set; }

        private ElementReference container;

        [Parameter]
        public TEditColumn Column { get; set; }

        private IDisposable _elementCollector;
        private IDisposable _stateChangeWatcher;
        private IDisposable _propertyWatcher;

        protected override void  OnParametersSet()
        {
            base.OnParametersSet();

            _elementCollector?.Dispose();
            _elementCollector = Column?.ElementCollector.Subscribe(RequestElement);

            _stateChangeWatcher?.Dispose();
            _stateChangeWatcher = Column?.StateChangeRequest.Subscribe(ReceiveStateChangeRequest);

            _propertyWatcher?.Dispose();
            _propertyWatcher = Column?.PropertyChanged.Subscribe(ReceivePropertyChange);
        }

        private void ReceivePropertyChange((object source, string prop) e)
        {
            // Only width changes matter here, because the width is written into the inline style.
            if (e.prop == "Width") StateHasChanged();
        }

        protected virtual void ReceiveStateChangeRequest(object obj)
        {
            // Re-renders for the matching row item, or for a null item, which the column sends to
            // refresh all containers.
            if (obj.RefEquals(Item))
                StateHasChanged();
            else if (obj == null)
                StateHasChanged();
        }

        private object Item => Row?.Item;

        private void RequestElement((List<ElementReference> refs, object item) data)
        {
            // A null item asks for every container in the column, as when measuring the widest
            // cell; otherwise only the row holding that item adds its element to the shared list.
            if (data.item == null || data.item.RefEquals(Item)) data.refs.Add(container);
        }

        public void Dispose()
        {
            _elementCollector?.Dispose();
            _stateChangeWatcher?.Dispose();
            _propertyWatcher?.Dispose();
        }

        [Parameter]
        public bool Border { get; set; } = true;

        [Parameter]
        public bool IsHeader { get; set; }

        [Parameter]
        public bool IsFooter { get; set; }

        private double columnwidth => Column?.Width ?? 75;

        /// <summary>
        /// Footers are always read-only, whatever the column says.
        /// </summary>
        private bool ReadOnly => IsFooter == true ? true : Column?.IsReadOnly ?? false;

        /// <summary>
        /// Headers get only the header class, never a read-only or editable one, and always get a
        /// border.
        /// </summary>
        private string Class => new CssBuilder()
                .AddClass("tcellcontainer", !IsHeader && !ReadOnly)
                .AddClass("tcellreadonlycontainer", !IsHeader && ReadOnly)
                .AddClass("tcellheadercontainer", IsHeader)
                .AddClass("tcellcontainerborder", Border || IsHeader)
                .Build();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            // tabindex -1 lets script focus the span without adding it to the Tab order.
            builder.AddAttribute(1, "tabindex", "-1");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "style", "width: " + columnwidth.ToString() + "px;");
            // Captures the rendered span so it can be handed to the column for measuring.
            builder.AddElementReferenceCapture(4, value => container = value);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "toverflowhidden");
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
