using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Calteto.UI.Tools;

namespace DorriRio;
// ReSharper disable once InconsistentNaming
/// <summary>定义 <see cref="AddTimecardView"/> 的核心行为。</summary>
public partial class AddTimecardView
{
    /// <summary>初始化 <see cref="AddTimecardView"/> 的新实例。</summary>
    public AddTimecardView()
    {
        InitializeComponent();
    }
}
public partial class ClockOperationView
{
    /// <summary>读取或更新 Locator 相关状态。</summary>
    private Calteto.Repository.ILocator Locator => (DataContext as Calteto.Repository.IHaveLocator)?.Locator;

    /// <summary>初始化 <see cref="ClockOperationView"/> 的新实例。</summary>
    public ClockOperationView()
    {
        InitializeComponent();
    }
    /// <summary>定义 <see cref="GridParts_OnCellEditEnded"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void GridParts_OnCellEditEnded(object? sender, GridViewCellEditEndedEventArgs e)
    {
        // Cancelled edits and edits where old and new data are the same reference are skipped, so
        // EditedBy is not stamped when nothing was committed.
        if (ReferenceEquals(e.OldData, e.NewData) || e.EditAction != GridViewEditAction.Commit)
        {
            return;
        }

        // Only rows that are IClockOperation are stamped.
        if (((e.Cell as FrameworkElement)?.DataContext) is IClockOperation part)
        {
            part.EditedBy = IDocumentAutoLocatorEX.GetUser(Locator).DisplayName;
        }
    }
    /// <summary>定义 <see cref="GridParts_OnDeleting"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void GridParts_OnDeleting(object? sender, GridViewDeletingEventArgs e)
    {
        // Every delete is cancelled, so clock records can never be removed through this grid.
        e.Cancel = true;
    }
}

/// <summary>定义 <see cref="QuickAddView"/> 的核心行为。</summary>
public partial class QuickAddView
{
    /// <summary>初始化 <see cref="QuickAddView"/> 的新实例。</summary>
    public QuickAddView()
    {
        InitializeComponent();
    }
}
