/*
 * Checks the update rules built on Velopack. UpdateFeedSelector picks the newest full release and
 * tells whether a delta chain reaches it, and decides what happens to a package already
 * downloaded. UpdateLockPolicy runs one check at a time. SkippedReleaseStore and
 * SkippedReleasePolicy remember a release the user skipped. PreviousReleaseSelector finds a
 * release to go back to. Full and Delta build feed assets that differ only in version, type and
 * file name.
 */
using Dorririo;
using Velopack;
using Velopack.Exceptions;

namespace DorriRio.Tests.Desktop;

public class UpdateRulesTests
{
    private static VelopackAsset Full(string v) =>
        new() { PackageId = "DorriRio", Version = SemanticVersion.Parse(v), Type = VelopackAssetType.Full, FileName = $"DorriRio-{v}-full.nupkg" };

    private static VelopackAsset Delta(string v) =>
        new() { PackageId = "DorriRio", Version = SemanticVersion.Parse(v), Type = VelopackAssetType.Delta, FileName = $"DorriRio-{v}-delta.nupkg" };

    [Fact]
    public void Feed_selection_takes_the_newest_full_release_through_deltas_when_the_chain_is_whole()
    {
        var current = SemanticVersion.Parse("10.4.0");
        var feed = new[] { Full("10.3.0"), Full("10.4.0"), Full("10.5.0"), Delta("10.5.0"), Full("10.6.0"), Delta("10.6.0") };

        // From 10.4.0, the deltas for 10.5.0 and 10.6.0 are both present, so the update is applied
        // through that chain without the full package.
        var chained = UpdateFeedSelector.Select(feed, current);
        Assert.Equal("10.6.0", chained.Target.Version.ToString());
        Assert.Equal(new[] { "10.5.0", "10.6.0" }, chained.Deltas.Select(d => d.Version.ToString()));
        Assert.False(chained.UsesFullPackage);

        // Without the 10.5.0 delta the chain is broken, so the same 10.6.0 target comes as a full
        // package.
        var gap = UpdateFeedSelector.Select(feed.Where(a => a.FileName != "DorriRio-10.5.0-delta.nupkg"), current);
        Assert.Equal("10.6.0", gap.Target.Version.ToString());
        Assert.True(gap.UsesFullPackage);

        // The result is null when already on the newest release and when there is no feed.
        Assert.Null(UpdateFeedSelector.Select(feed, SemanticVersion.Parse("10.6.0")));
        Assert.Null(UpdateFeedSelector.Select(null, current));
    }

    [Fact]
    public void A_downloaded_release_is_applied_unless_the_feed_moved_past_it()
    {
        var v5 = SemanticVersion.Parse("10.5.0");
        var v6 = SemanticVersion.Parse("10.6.0");

        // With nothing downloaded the result is None; a download at the newest version is applied,
        // and so is an older one when the feed is unavailable.
        Assert.Equal(PendingUpdateAction.None, UpdateFeedSelector.DecidePending(null, v6, null, null, false));
        Assert.Equal(PendingUpdateAction.Apply, UpdateFeedSelector.DecidePending(v6, v6, "a.nupkg", null, false));
        Assert.Equal(PendingUpdateAction.Apply, UpdateFeedSelector.DecidePending(v5, v6, "a.nupkg", null, feedUnavailable: true));
        Assert.Equal(PendingUpdateAction.Replace, UpdateFeedSelector.DecidePending(v5, v6, "a.nupkg", "b.nupkg", false));
        // When the feed has moved on, two different package names give Replace, while these two
        // paths, which differ only in directory and letter case, give KeepAsDeltaBase.
        Assert.Equal(PendingUpdateAction.KeepAsDeltaBase, UpdateFeedSelector.DecidePending(v5, v6, "/home/u/packages/A.nupkg", "/feed/a.nupkg", false));
    }

    [Fact]
    public async Task Update_checks_run_one_at_a_time_and_a_held_velopack_lock_counts_as_skipped()
    {
        Assert.Equal(UpdateCheckOutcome.Finished, await UpdateLockPolicy.RunAsync(() => Task.CompletedTask));

        var release = new TaskCompletionSource();
        // first holds the check open until release completes, so a second call made meanwhile
        // reports AlreadyRunning.
        var first = UpdateLockPolicy.RunAsync(() => release.Task);
        Assert.Equal(UpdateCheckOutcome.AlreadyRunning, await UpdateLockPolicy.RunAsync(() => Task.CompletedTask));
        release.SetResult();
        Assert.Equal(UpdateCheckOutcome.Finished, await first);

        // AcquireLockFailedException has no public constructor, so it is created through
        // reflection; the policy maps it to LockHeld, while any other exception is rethrown.
        Assert.Equal(UpdateCheckOutcome.LockHeld, await UpdateLockPolicy.RunAsync(() => throw (Exception)Activator.CreateInstance(typeof(AcquireLockFailedException), nonPublic: true)!));
        await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateLockPolicy.RunAsync(() => throw new InvalidOperationException()));
        // After both failures a new check still finishes, so the one-at-a-time lock was released.
        Assert.Equal(UpdateCheckOutcome.Finished, await UpdateLockPolicy.RunAsync(() => Task.CompletedTask));
    }

    [Fact]
    public void A_skipped_release_is_passed_over_until_the_user_chooses_to_download_it()
    {
        // A unique temp directory keeps runs from sharing the store file, and it is deleted at the
        // end.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "skipped-release.json");
        var store = new SkippedReleaseStore(path);
        var v6 = SemanticVersion.Parse("10.6.0");

        Assert.Equal(SkippedUpdateAction.Download, SkippedReleasePolicy.Decide(store.Load(), "10.6.0", userInitiated: false));

        store.Skip(v6);
        // A new store over the same path reads what Skip wrote, so the skip is kept in the file.
        var skipped = new SkippedReleaseStore(path).Load();
        Assert.Equal(SkippedUpdateAction.Skip, SkippedReleasePolicy.Decide(skipped, "10.6.0", userInitiated: false));
        // A user-initiated check asks instead of skipping, and a different version is downloaded
        // as usual.
        Assert.Equal(SkippedUpdateAction.Ask, SkippedReleasePolicy.Decide(skipped, "10.6.0", userInitiated: true));
        Assert.Equal(SkippedUpdateAction.Download, SkippedReleasePolicy.Decide(skipped, "10.7.0", userInitiated: false));

        store.Allow(v6);
        Assert.Equal(SkippedUpdateAction.Download, SkippedReleasePolicy.Decide(store.Load(), "10.6.0", userInitiated: false));

        // RememberLeftVersion also makes that version Skip on an unattended check.
        store.RememberLeftVersion(v6);
        Assert.Equal(SkippedUpdateAction.Skip, SkippedReleasePolicy.Decide(store.Load(), "10.6.0", userInitiated: false));

        File.WriteAllText(path, "not json");
        // A file that does not parse is treated as an empty store, so the release downloads.
        Assert.Equal(SkippedUpdateAction.Download, SkippedReleasePolicy.Decide(store.Load(), "10.6.0", userInitiated: false));
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }

    [Fact]
    public void Declining_the_downloaded_release_makes_the_rest_of_the_check_unattended()
    {
        // Only a user-initiated check whose pending download was not declined stays
        // user-initiated.
        Assert.True(SkippedReleasePolicy.FeedCheckIsUserInitiated(userInitiated: true, pendingDeclined: false));
        Assert.False(SkippedReleasePolicy.FeedCheckIsUserInitiated(userInitiated: true, pendingDeclined: true));
        Assert.False(SkippedReleasePolicy.FeedCheckIsUserInitiated(userInitiated: false, pendingDeclined: false));
    }

    [Fact]
    public void Going_back_takes_the_newest_full_release_below_the_running_one()
    {
        var feed = new[] { Full("10.3.0"), Full("10.4.0"), Delta("10.4.0"), Full("10.5.0"), Full("10.6.0") };

        // The newest full release below 10.5.0 is 10.4.0, and the 10.4.0 delta is not counted;
        // nothing lies below 10.3.0, and a null feed gives null.
        Assert.Equal("10.4.0", PreviousReleaseSelector.PreviousFullRelease(feed, SemanticVersion.Parse("10.5.0")).Version.ToString());
        Assert.Null(PreviousReleaseSelector.PreviousFullRelease(feed, SemanticVersion.Parse("10.3.0")));
        Assert.Null(PreviousReleaseSelector.PreviousFullRelease(null, SemanticVersion.Parse("10.5.0")));
    }
}
