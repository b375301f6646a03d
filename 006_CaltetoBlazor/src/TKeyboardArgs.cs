/*
 * Carries one browser keyboard event: code names the physical key, key the typed value, plus
 * modifier flags.
 */
using Microsoft.JSInterop.Implementation;

namespace Calteto.Blazor
{
    public class TKeyboardArgs
    {
        public string code { get; set; }
        public bool ctrlKey { get; set; }
        public bool altKey { get; set; }
        public bool shiftKey { get; set; }
        public string key { get; set; }
    }
}
