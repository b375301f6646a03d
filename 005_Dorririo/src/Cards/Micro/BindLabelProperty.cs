/*
 * Two IBindSelector implementations pick a member name from a data context: its first
 * string-valued title property (DisplayName, Title, Header and lower-case forms), or its close
 * method name, or empty when none is found.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cards.Micro
{
    public class HeaderPropertySelector : IBindSelector
    {
        public string GetPropertyName(object datacontext)
        {
            return datacontext.GetHeaderPropertyName();
        }
    }

    public class CloseSelector : IBindSelector
    {
        public string GetPropertyName(object datacontext)
        {
            return datacontext.GetCloseMethodName();
        }
    }
}
