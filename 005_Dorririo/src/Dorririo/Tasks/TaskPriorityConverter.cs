/*
 * WPF value converter between a numeric importance and a task priority level. A value that is not
 * a double reaches FromImportance as null, and ConvertBack returns Binding.DoNothing for anything
 * but a TaskPriorityLevel, which leaves the bound source unchanged.
 */
using System;
using System.Windows.Data;
using Dorririo.UI.Tasks;

namespace DorriRio.Tasks
{
    public sealed class TaskPriorityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture) =>
            TaskPriority.FromImportance(value is double d ? d : (double?)null);

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture) =>
            value is TaskPriorityLevel level ? TaskPriority.ToImportance(level) : Binding.DoNothing;

    }

}
