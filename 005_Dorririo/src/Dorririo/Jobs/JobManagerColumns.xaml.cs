/*
 * Backs a job manager view. Its filter predicates split jobs into overbilled, underbilled and
 * retention lists. Its click and edit-committed handlers recalculate extra-price rows. A
 * recalculation is handed to the enclosing job view model, found by walking parents from the
 * control that raised the event. Without that view model, a calculator is built from a repository
 * reached through a locator.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using DorriRio.Jobs;
using Calteto.Repository;
using Calteto.UI.Tools;

namespace Dorririo.Jobs;

public partial class JobManagerColumns
{
    public JobManagerColumns() => InitializeComponent();

    /// <summary>
    /// Objects that are not jobs pass every filter. A non-retention job with BillableAmount -5 is
    /// overbilled.
    /// </summary>
    public bool Filter_Overbilled(object obj) =>
        obj is not IJob job || !job.FlagForRetention && job.BillableAmount < 0;

    /// <summary>
    /// A zero amount counts as underbilled, so no non-retention job lands in both lists.
    /// </summary>
    public bool Filter_Underbilled(object obj) =>
        obj is not IJob job || !job.FlagForRetention && job.BillableAmount >= 0;

    private bool Filter_Retention(object obj) =>
        obj is not IJob job || job.FlagForRetention;

    private void SalesTaxRefreshClick(object sender, RoutedEventArgs e) =>
        ((sender as Button)?.DataContext as IJobVM)?.SetTaxInfoAsync();

    private async void refresh_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not DependencyObject source)
            return;

        // A row bound directly is checked first, then a price found through the button's parent
        // data context, then a price view model that recalculates itself.
        if (sender is Button { DataContext: jobExtraPrice price })
            await RecalculateExtraPrice(price, source);
        else if (sender is Button button && button.GetParentDataContext<jobExtraPrice>() is { } mappedRow)
            await RecalculateExtraPrice(mappedRow, source);
        else if (sender is Button { DataContext: JobExtraPriceViewModel vm })
            await vm.Recalculate();
    }

    private async Task RecalculateExtraPrice(jobExtraPrice price, DependencyObject source)
    {
        if (price.GetParentDoc() is not IJobExtra jobExtra)
            return;

        // Going through the job view model lets it update the job as well as the price; the
        // fallback path below recalculates the price alone.
        if (FindJobInfoViewModel(source) is { } jobInfo)
        {
            await jobInfo.RecalcJobExtraAsync(jobExtra, price);
            return;
        }

        var repo = price.FirstRepository(FindLocator(source));
        if (repo is null) return;

        var locator = repo.Locator;
        var mCache = locator.Current.Resolve<IMTypeMSizeCache>();
        var calculator = new SOVCalculator(repo, mCache);
        await new JobExtraPriceViewModel(price, locator, calculator).Recalculate();
    }

    private async void JobExtraPriceEditCommitted(object sender, EditCommittedEventArgs args)
    {
        if (args.Item is not jobExtraPrice price ||
            sender is not DependencyObject source)
            return;

        switch (args.Property)
        {
            // These pricing inputs need the full recalculation. Any other edit recomputes the
            // price, syncs accepted values and refreshes the job totals.
            case nameof(jobExtraPrice.PriceType):
            case nameof(jobExtraPrice.RoundPrice):
            case nameof(jobExtraPrice.price):
                await RecalculateExtraPrice(price, source);
                break;
            default:
                if (price.GetParentDoc() is IJobExtra jobExtra)
                {
                    jobEX.RecalcPrice(jobExtra);
                    jobEX.SyncAcceptedFromPrices(jobExtra, FindLocator(source));
                    FindJobInfoViewModel(source)?.RecalcJob();
                }

                break;
        }
    }

    private static JobInfoViewModel? FindJobInfoViewModel(DependencyObject source)
    {
        // The first FrameworkElement found via GetParent whose DataContext is a JobInfoViewModel
        // wins; the loop ends with null once there is no parent.
        for (var current = source; current is not null; current = current.GetParent())
        {
            if (current is FrameworkElement { DataContext: JobInfoViewModel jobInfoVm })
                return jobInfoVm;
        }

        return null;
    }

    /// <summary>
    /// Prefers the locator of the enclosing job view model and falls back to the nearest data
    /// context that has one (a price row's extra); throws when neither supplies one.
    /// </summary>
    private static ILocator FindLocator(DependencyObject source)
    {
        if (FindJobInfoViewModel(source)?.Locator is { } locator)
            return locator;

        if (source.FindLogicalDataContext<IHaveLocator>() is { } scopeVm)
            return scopeVm.Locator;

        throw new InvalidOperationException("Could not resolve ILocator for job extra price recalculation.");
    }
}
