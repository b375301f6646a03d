/*
 * Shows a bid's job links in one list and search results in another: searching passes the query
 * text to the injected search delegate, Add turns the selected result into a link on the bid, and
 * Remove, Open and Folder act on the selected link.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services.Files;

namespace DorriRio.Bids;

/// <summary>
/// Lists a bid's job links and lets the user search for jobs, add a found
/// job price as a link, remove a link, open the linked job or its folder.
/// </summary>
public partial class BidJobLinksWindow : Window
{
    private readonly IBid _bid;
    private readonly Func<string, CancellationToken, Task<IReadOnlyList<JobPriceChoice>>> _search;
    private readonly ILocator _locator;
    public BidJobLinksWindow(IBid bid,
        Func<string, CancellationToken, Task<IReadOnlyList<JobPriceChoice>>> search,
        ILocator locator)
    {
        _bid = bid; _search = search; _locator = locator;
        InitializeComponent();
        // The list is bound to the bid's own jobLinks collection, and Add and Remove go through
        // BidJobLink with the bid rather than editing the list controls.
        Links.ItemsSource = bid.jobLinks;
    }

    private void Query_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter) FindAsync();
    }
    private void Find_Click(object sender, RoutedEventArgs e) => FindAsync();
    private async Task FindAsync()
    {
        // The search is passed CancellationToken.None, so this window never cancels a running
        // search.
        var hits = await _search(Query.Text, CancellationToken.None);
        Results.ItemsSource = hits;
    }
    private void Add_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the selected result is a JobPriceChoice.
        if (Results.SelectedItem is not JobPriceChoice choice) return;
        BidJobLink.Add(_bid,
            choice.JobId,
            choice.JobNumber,
            choice.JobPriceId,
            choice.JobPriceNumber,
            false);
    }
    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (Links.SelectedItem is BidJobGlue glue)
            BidJobLink.Remove(_bid, glue);
    }
    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // Open needs a selected link with a non-blank job number. Escaping keeps the number as one
        // path segment, so "A/1" becomes "/job/A%2F1". If no navigation service resolves, no tab
        // opens.
        if (Links.SelectedItem is not BidJobGlue glue || string.IsNullOrWhiteSpace(glue.jobNumber)) return;
        _locator.Resolve<Dorririo.ViewModels.Abstractions.INavigationService>()
            ?.OpenInNewTab("/job/" + Uri.EscapeDataString(glue.jobNumber));
    }
    private async void Folder_Click(object sender, RoutedEventArgs e)
    {
        if (Links.SelectedItem is not BidJobGlue glue || string.IsNullOrWhiteSpace(glue.jobNumber)) return;
        await FileOpenFeedback.ShowIfNotOpened(
            DorriRio.Jobs.jobExtensions.OpenJobFolderByNumberAsync(_locator, glue.jobNumber), _locator);
    }
}
