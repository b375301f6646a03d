/*
 * A column type that is always read-only.
 */
using Calteto.Tools;
using MudBlazor.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Reactive.Subjects;

namespace Calteto.Blazor
{
    public class ViewColumn : TEditColumn
    {
        public ViewColumn() : base()
        {
        }

        /// <summary>
        /// The setter discards assignments, so passing IsReadOnly=false has no effect.
        /// </summary>
        public override bool IsReadOnly { get => true; set { } }
    }
}
