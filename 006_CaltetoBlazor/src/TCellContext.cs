/*
 * Holds CSS text-align keyword constants and an enum naming footer kinds: none, three aggregates,
 * or a custom template.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public static class TTextAlign
    {
        public const string Left = "left";
        public const string Right = "right";
        public const string Center = "center";
        public const string Justify = "justify";
        public const string Initial = "initial";
        public const string Inherit = "inherit";
    }
    public enum FooterType
    {
        None,
        Sum,
        Average,
        Count,
        Template
    }
}
