using Calteto.Repository;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using DynamicData;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Calteto.Tools;

namespace Calteto.Blazor
{
    /// <summary>
    /// A grid column that reports its property changes as (sender, property name) pairs.
    /// </summary>
    public interface IEditColumn : IReactivePropertyChanged
    {
        TEditGrid Grid { get; set; }

        /// <summary>
        /// Editing content.
        /// </summary>
        RenderFragment<ICellContext>? EditTemplate { get; set; }

        /// <summary>
        /// Template for the underlying cell that is not being edited.
        /// </summary>
        RenderFragment<ICellContext>? ContentTemplate { get; set; }

        /// <summary>
        /// Template for the header
        /// </summary>
        RenderFragment<ICellContext>? HeaderTemplate { get; set; }

        /// <summary>
        /// Column receives this request to make a cell active, which will put it in edit mode.
        /// </summary>
        IObservable<(object item, string property)> ActivateRequest { get; }

        /// <summary>
        /// Converters that move a value between the text used by the editor and the stored value,
        /// and they can be null on the column.
        /// </summary>
        Func<object, object>? FromStringFunc { get; set; }

        Func<object, string>? ToStringFunc { get; set; }

        /// <summary>
        /// MinWidth and MaxWidth bound the width, while Width is the width in effect and
        /// DesiredWidth the width the column asks for.
        /// </summary>
        double MaxWidth { get; set; }
        double MinWidth { get; set; }

        double Width { get; }
        double DesiredWidth { get; }
    }
}
