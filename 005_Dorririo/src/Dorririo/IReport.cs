/*
 * Contract for a report that builds its pages as WPF elements and fetches its data asynchronously.
 * It exposes two dates, one text parameter, and the labels and visibility flags that tell a form
 * which of these to show.
 */
namespace DorriRio
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;

    public interface IReport
    {
        Task<IEnumerable<FrameworkElement>> GetPages();

        Task<IEnumerable<object>> GetData();

        DateTime Date1 { get; set; }
        DateTime Date2 { get; set; }

        bool Date1Visible { get; }

        bool Date2Visible { get; }

        string Date1Label { get; }

        string Date2Label { get; }

        Size PageSize { get; set; }

        DateTime PrintDate { get; }

        string Parameter { get; set; }

        string ParameterLabel { get; }

        bool ParameterVisible { get; }
    }
}
