using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.UI.Tools;

namespace Cards.Material;
/// <summary>定义 <see cref="PoView"/> 的核心行为。</summary>
public partial class PoView
{
    /// <summary>初始化 <see cref="PoView"/> 的新实例。</summary>
    public PoView()
    {
        InitializeComponent();
    }

    /// <summary>定义 <see cref="taxes_OnEditEnded"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void taxes_OnEditEnded(object sender, EventArgs e)
    {
        // Every handler does nothing unless the DataContext is a PoViewModel, including when it is
        // null.
        if (DataContext is PoViewModel model)
        {
            // The rate is derived from the taxes first, so that Recalc computes totals with the
            // new rate rather than the old one.
            model.CalcTaxRate();
            model.Recalc();
        }
    }

    /// <summary>定义 <see cref="Taxrate_OnEditEnded"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void Taxrate_OnEditEnded(object sender, EventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            // Only totals are recalculated, so a rate typed in directly is not replaced by one
            // derived from the taxes.
            model.Recalc();
        }
    }

    /// <summary>定义 <see cref="Recalculate"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void Recalculate(object sender, EventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            model.Recalc();
        }
    }

    /// <summary>定义 <see cref="itemsList_EditCommited"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="args">参数 args。</param>
    private void itemsList_EditCommited(object sender, EditCommittedEventArgs args)
    {
        if (DataContext is PoViewModel model)
        {
            // Only the committed line is passed in, not the whole order.
            model.Recalc(args.Item);
        }
    }

    /// <summary>定义 <see cref="deleteitems_click"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void deleteitems_click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            model.DeletePoItems();
        }
    }

    /// <summary>定义 <see cref="copyitems_click"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="e">参数 e。</param>
    private void copyitems_click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            // Selected rows that are not poitem are dropped, and an empty selection passes an
            // empty sequence.
            var selected = itemsList.Selection.GetSelectedItems().OfType<poitem>();
            model.CopyPoItems(selected);
        }
    }

    /// <summary>定义 <see cref="DateIssued_Changed"/> 的核心行为。</summary>
    /// <param name="sender">参数 sender。</param>
    /// <param name="args">参数 args。</param>
    private void DateIssued_Changed(object sender, EditCommittedEventArgs args)
    {
        if (DataContext is PoViewModel model)
        {
            model.UpdateDates();
        }
    }
}
