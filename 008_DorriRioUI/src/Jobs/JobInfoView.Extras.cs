/*
 * Exposes the job view model's extras to the extras screen and its edit session. Selection, flags,
 * bid price loading and previews, estimator updates and job recalcs forward to the view model. The
 * class also loads the user list on first read and previews percent complete for a status from the
 * extra's jobSOV. After a property commit it marks and recalculates the extra, and it opens a
 * bid's page in a new tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.ViewModels;
using Calteto.Repository;
using Calteto.Tools;
using Microsoft.Extensions.DependencyInjection;

namespace Dorririo.UI.Jobs;

/// Web adapter for <see cref="JobInfoViewModel.Extras" />; forwards to
/// the existing <see cref="JobInfoViewModel" /> extra commands.
public sealed class WebJobExtrasScreen : IJobExtrasScreen
{
    readonly JobInfoViewModel _vm;
    /// <summary>
    /// Ensures the user load starts once; it resets on failure so the next read tries again.
    /// </summary>
    bool _usersRequested;

    public WebJobExtrasScreen( JobInfoViewModel vm )
    {
        _vm = vm ?? throw new System.ArgumentNullException( nameof( vm ));
        _vm.OnChange += () => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( string.Empty ));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public DocumentSet<jobExtra>? Extras => _vm.Prices;
    public jobExtra? SelectedExtra
    {
        get => _vm.SelectedExtra;
        set
        {
            if( ReferenceEquals( _vm.SelectedExtra, value )) return;
            _vm.SelectedExtra = value;
            Raise( nameof( SelectedExtra ));
        }
    }
    public bool HideNoCostExtras => _vm.HideNoCostExtras;
    public bool CanCreate => _vm.CanCreate;
    public IEnumerable<UserLink> UserLinks
    {
        get
        {
            // With no user link service, an empty list is returned.
            IUserLinkService? users = _vm.Locator.Resolve<IUserLinkService>();
            if( users is null ) return Array.Empty<UserLink>();
            if( !_usersRequested )
            {
                _usersRequested = true;
                // The load runs without being awaited, so this read returns the current links.
                // UserLinks is raised once loading finishes.
                _ = LoadUsersAsync( users );
            }
            return users.Links;
        }
    }

    public void NewJobExtra() => _vm.NewJobExtra();
    public void DeleteJobExtra() => _vm.DeleteJobExtra();
    public void CreateBidFromExtra() => _vm.CreateBidFromExtraAsync();
    public void ToggleNoCostExtras() => _vm.ToggleNoCostExtras();
    /// <summary>
    /// These void forms start the same view model work as the Task forms but return before it
    /// finishes.
    /// </summary>
    public void LoadBidPrices( IJobExtra extra ) => _vm.LoadBidPricesAsync( extra );
    public Task LoadBidPricesAsync( IJobExtra extra ) => _vm.LoadBidPricesAsync( extra );
    public Task<System.Collections.Generic.IReadOnlyList<bidPrice>> PreviewBidPricesAsync( string bidNo )
    {
        return _vm.PreviewBidPricesAsync( bidNo );
    }

    public void UpdateEstimator( IJobExtra extra ) => _vm.UpdateEstimatorAsync( extra );
    public Task UpdateEstimatorAsync( IJobExtra extra ) => _vm.UpdateEstimatorAsync( extra );

    public void RecalcJob() => _vm.RecalcJobAsync();
    public Task RecalcJobAsync() => _vm.RecalcJobAsync();

    public decimal PreviewStatusPercent( IJobExtra extra, JobStatus? status )
    {
        jobSOV? sov = FindExistingSov( extra );
        // Without a jobSOV the extra's current percent is kept. Otherwise the percent comes from
        // the jobSOV for the converted status.
        return sov is null ? extra.PercentComplete : sov.GetPercentageComplete( status.ConvertStatus(), _vm.Locator );
    }

    public void NotifyExtraPropertyCommitted( IJobExtra extra, string property )
    {
        // Status and percent commits set their flags before price and percent are recalculated for
        // every property. Accepted is synced from prices only for the Prices property.
        if( property == "Status" ) extra.NewStatus = true;
        if( property == "PercentComplete" ) extra.NewPercentageComplete = true;
        extra.RecalcPrice();
        extra.RecalcPercentComplete( _vm.Locator );
        if( property == "Prices" ) extra.SyncAcceptedFromPrices( _vm.Locator );
    }

    public Task OpenBid( IJobExtra extra )
    {
        if( extra.BidNo.IsEmpty()) return Task.CompletedTask;
        // The bid number is escaped, so "A/1" opens "/bid/A%2F1".
        _vm.Locator.Resolve<Dorririo.ViewModels.Abstractions.INavigationService>()?.OpenInNewTab(
            "/bid/" + Uri.EscapeDataString( extra.BidNo ));
        return Task.CompletedTask;
    }

    public Task RecalcJobExtraAsync( IJobExtra extra, jobExtraPrice price )
    {
        // Extras that are not jobExtra instances are not recalculated.
        if( extra is not jobExtra je ) return Task.CompletedTask;
        return _vm.RecalcJobExtraAsync( je, price );
    }

    jobSOV? FindExistingSov( IJobExtra extra )
    {
        ILocator locator = _vm.Locator;
        // The cached jobSOV is looked up by sovId first. If the id is empty or not cached, the
        // first cached jobSOV whose jobPriceId matches the extra's Id is used.
        if( !string.IsNullOrEmpty( extra.sovId ))
        {
            jobSOV? exact = locator.CacheItem<jobSOV>( extra.sovId );
            if( exact is not null ) return exact;
        }

        using DocumentSet<jobSOV> sovs = locator.CacheQuery<jobSOV>( sov => sov.jobPriceId == extra.Id );
        return sovs.FirstOrDefault();
    }

    async Task LoadUsersAsync( IUserLinkService users )
    {
        try
        {
            await users.EnsureUsersLoaded();
            // The change is raised so the screen reads the loaded links.
            Raise( nameof( UserLinks ));
        }
        catch( Exception ex )
        {
            _usersRequested = false;
            await _vm.Locator.SendErrorAsync( ex );
        }
    }

    void Raise( string name ) => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ));
}
