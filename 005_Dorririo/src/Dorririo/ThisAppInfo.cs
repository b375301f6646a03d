/*
 * Drives the installed app's self-update through Velopack and also reports version and runtime
 * details. Self-update covers checking the feed, downloading in the background, offering or
 * skipping releases, going back to an earlier release and applying a pending one on restart. A
 * check enters through CheckForUpdates, which runs CheckForUpdatesOnceAsync behind
 * UpdateLockPolicy's gate. That method first lets OfferPending answer with an already downloaded
 * package, then asks AcceptVersion, backed by SkippedReleaseStore and the user's Yes or No, before
 * downloading and calling NotifyUpdateReady. Status text goes to the TMessenger resolved from the
 * locator, and every path builds its update manager through CreateUpdateManager.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Cards.Documents;
using Cards.Services;
using DorriRio.Shell;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Dorririo;

public class ThisAppInfo {

	/// <summary>
	/// The same feed address backs the update manager and the direct feed read in
	/// FindPreviousReleaseAsync.
	/// </summary>
	internal const string DefaultUpdateUrl = "https://updates.example";

	/// <summary>
	/// Holds the messenger of the most recent check or go-back. ApplyPendingUpdate has no messenger
	/// of its own, so it reports failure here and stays silent if no check has set this yet.
	/// </summary>
	private static TMessenger? _updateStatusMessenger;

	/// <summary>Whether the update-ready status has already been shown.</summary>
	private static bool _updateReadyAnnounced;

	/// <summary>Builds the update channel. Null for the real Velopack client; tests inject their own.</summary>
	internal static Func<UpdateManager>? UpdateManagerFactory;

	/// <summary>
	/// Hands the key and version to the given service's Register. Nothing else is done here.
	/// </summary>
	public static void RegisterRaygun( string key, string version, RaygunService raygun ) {
		raygun.Register( key, version );
	}

	public static Version GetThisAssemblyVersion() {
		// Reads the file version resource of the executing assembly's file, not its assembly
		// version attribute.
		var info = FileVersionInfo.GetVersionInfo( System.Reflection.Assembly.GetExecutingAssembly().Location );
		// A missing file version falls back to 0.0.0. A file version string that Version cannot
		// parse throws.
		return new Version( info.FileVersion ?? "0.0.0" );
	}

	public static Window? MainWindow { get; set; }

	public static string GetInstallLocation() {
		// Returns the path of the assembly file itself, not the folder holding it.
		return System.Reflection.Assembly.GetExecutingAssembly().Location;
	}

	/// <summary>Checks the Velopack feed for a newer package, downloads it in the background and tells the caller when it is ready.</summary>
	public static async Task CheckForUpdates( ILocator loc, bool userInitiated = true ) {
		await CheckForUpdatesAsync( loc, userInitiated );
	}

	private static async Task CheckForUpdatesAsync( ILocator loc, bool userInitiated ) {
		// RunAsync returns AlreadyRunning without calling the check when another check in this
		// process holds the gate, and LockHeld when Velopack's own lock was taken. Only the first
		// gets a status here, and only for a check the user asked for.
		var outcome = await UpdateLockPolicy.RunAsync( () => CheckForUpdatesOnceAsync( loc, userInitiated ) );
		if ( outcome == UpdateCheckOutcome.AlreadyRunning && userInitiated ) {
			SendStatus( loc.Resolve<TMessenger>(), UpdateLockPolicy.AlreadyRunningStatus, duration: TimeSpan.FromSeconds( 7 ) );
		}
	}

	private static async Task CheckForUpdatesOnceAsync( ILocator loc, bool userInitiated ) {
		var caller = loc.Resolve<TMessenger>();
		// Under a debugger no check runs at all, not even the not-installed notice.
		if ( Debugger.IsAttached ) return;

		try {
			var mgr = CreateUpdateManager();
			if ( !mgr.IsInstalled ) {
				if ( userInitiated )
					SendStatus( caller,
						"Auto-update is available only for the installed app.",
						duration: TimeSpan.FromSeconds( 7 ) );
				return;
			}

			// Kept so a later ApplyPendingUpdate can report a restart failure to the same place.
			_updateStatusMessenger = caller;
			UpdateInfo? update = null;
			// Set by OfferPending when a pending package is superseded by a newer feed release. It
			// is deleted only after the newer download succeeds, so a failed download leaves it in
			// place.
			VelopackAsset? discardPendingAfterDownload = null;
			try {
				update = await mgr.CheckForUpdatesAsync();
			} catch ( Exception ex ) when ( UpdateLockPolicy.IsBenignOverlap( ex ) ) {
				// Rethrown past the inner handler so the outer catch and RunAsync treat a held
				// lock as a skipped check, not as a feed failure.
				throw;
			} catch ( Exception ex ) {
				// The feed could not be checked, but a package was already downloaded — offer it
				// instead of reporting a failure.
				if ( OfferPending( mgr, null, true, userInitiated, caller, loc, out _, out _ ) ) return;
				// Any other failure falls to the outer catch-all, which shows an error status and
				// sends it to the error service.
				if ( !UpdateFeedPolicy.IsUnreachable( ex ) ) throw;
				// Velopack wraps a failed feed check in this exception: offline, a drive that is
				// no longer there, or the feed answering with something unreadable. There is no
				// feed to check, so there is nothing to install or to report as an error.
				if ( userInitiated )
					SendStatus( caller, "Could not check for updates.", duration: TimeSpan.FromSeconds( 7 ) );
				return;
			}

			// With the feed reachable, OfferPending judges the pending package against the newest
			// feed release. It may answer the check itself, mark a superseded package for
			// deletion, or report that the user declined it.
			if ( OfferPending(mgr, update, false, userInitiated, caller, loc, out var pendingDeclined, out discardPendingAfterDownload) ) return;

			// A null update means the feed holds nothing newer than the installed release.
			if ( update == null ) {
				// The text uses three parts of the package version, such as "1.4.2 is the latest
				// version".
				if ( userInitiated )
					SendStatus( caller, GetPackageVersion().ToString( 3 ) + " is the latest version",
						duration: TimeSpan.FromSeconds( 7 ) );
				return;
			}

			var latest = update.TargetFullRelease.Version;

			// A version the user declined is not offered again; the skip policy decides.
			var feedCheckIsUserInitiated = SkippedReleasePolicy.FeedCheckIsUserInitiated( userInitiated, pendingDeclined );
			// A release without a version cannot be judged against the skip record, so nothing is
			// offered.
			if ( latest == null )
				return;

			// When the feed release is refused, a downloaded package below the refused version may
			// still be offered instead.
			if ( !AcceptVersion(latest, feedCheckIsUserInitiated, caller, null, loc, out _)) {
				OfferOlderPending( mgr, latest, userInitiated, caller, loc );
				return;
			}

			SendStatus( caller, $"Update available to v{latest} — downloading in the background.",
				duration: TimeSpan.FromMinutes( 2 ) );
			// Starting at -10 lets the first callback at 0% through. After that, a value is shown
			// only when it is at least 10 above the last shown one, or is 100. For example, 0, 5,
			// 12, 19, 22 shows 0, 12 and 22.
			var lastProgress = -10;
			await mgr.DownloadUpdatesAsync( update, percent => {
				// Coarse increments avoid flooding the status bar.
				if ( percent - lastProgress < 10 && percent < 100 ) return;
				lastProgress = percent;
				// Progress may arrive off the UI thread, so the status is posted to the dispatcher
				// without waiting. It is dropped when there is no Application.
				var dispatcher = Application.Current?.Dispatcher;
				if ( dispatcher == null ) return;
				_ = dispatcher.InvokeAsync( () =>
					SendStatus( caller, $"Update progress — {percent}%",
						duration: TimeSpan.FromMinutes( 2 ) ) );
			} );
			// The superseded package is deleted only once the newer one is fully downloaded.
			if ( discardPendingAfterDownload != null ) DiscardLocalPackage( discardPendingAfterDownload );
			// Passed as user-initiated so the ready status shows even when an earlier unattended
			// check already announced a download.
			NotifyUpdateReady( caller, userInitiated: true );
		} catch ( Exception ex ) when ( UpdateLockPolicy.IsBenignOverlap( ex ) ) {
			if ( userInitiated )
				SendStatus( caller, UpdateLockPolicy.AlreadyRunningStatus, duration: TimeSpan.FromSeconds( 7 ) );
			// Rethrown so RunAsync logs the held lock and returns LockHeld. CheckForUpdatesAsync
			// then adds no second status, because the outcome is not AlreadyRunning.
			throw;
		} catch ( Exception ex ) when ( UpdateFeedPolicy.IsUnreachable( ex ) ) {
			// The feed stopped answering mid-check or mid-download — a drive that disappeared, a
			// network that went down. There is nothing to install and nothing to report.
			if ( userInitiated )
				SendStatus( caller, "Could not check for updates.", duration: TimeSpan.FromSeconds( 7 ) );
		} catch ( Exception ex ) {
			// An unexpected failure shows an error status only for a check the user asked for, but
			// it always goes to the error service.
			if ( userInitiated )
				SendStatus( caller, "Could not check for updates.", true );
			ReportError( ex );
		}
	}

	/// <summary>
	/// Tests set UpdateManagerFactory. A factory that returns null also falls back to the real
	/// manager.
	/// </summary>
	private static UpdateManager CreateUpdateManager()
		=> UpdateManagerFactory?.Invoke() ?? new DorririoUpdateManager( DefaultUpdateUrl );

	/// <summary>
	/// Offers a release Velopack has already downloaded but not yet applied. A pending release
	/// the feed has moved past is not offered: it is either replaced by the newer download or
	/// kept as the base its delta builds on.
	/// </summary>
	/// <returns>
	/// <c>true</c> when that package answered the check. <paramref name="pendingWasDeclined"/>
	/// is set when it did not because the user skipped it: the caller goes on to look in the
	/// feed instead of taking the pending one.
	/// </returns>
	private static bool OfferPending( UpdateManager mgr, UpdateInfo? update, bool feedUnavailable, bool userInitiated, TMessenger caller, ILocator loc, out bool pendingWasDeclined, out VelopackAsset? discardAfterDownload ) {
		pendingWasDeclined = false;
		discardAfterDownload = null;
		// Returns false when nothing is downloaded or the pending asset has no version, leaving
		// both outs at their defaults.
		if ( mgr.UpdatePendingRestart is not { Version: { } pendingVersion } pending ) return false;

		var newest = update?.TargetFullRelease?.Version;
		// Example: pending 1.2.0 and feed newest 1.3.0 give KeepAsDeltaBase when the feed's base
		// release file is the pending file, and Replace otherwise. A feed newest of 1.2.0 or
		// lower, or an unreadable feed, gives Apply and falls through to offering the pending
		// release.
		switch ( UpdateFeedSelector.DecidePending( pendingVersion, newest, pending.FileName, update?.BaseRelease?.FileName, feedUnavailable ) ) {
			case PendingUpdateAction.None:
				return false;
			case PendingUpdateAction.Replace:
				discardAfterDownload = pending;
				return false;
			case PendingUpdateAction.KeepAsDeltaBase:
				return false;
		}

		// The pending package passes the same skip decision as a feed release. If it is skipped,
		// AcceptVersion deletes it.
		if ( AcceptVersion( pendingVersion, userInitiated, caller, pending, loc, out var pendingDeclined ) ) {
			NotifyUpdateReady( caller, userInitiated );
			return true;
		}

		// Unless the user declined it and the feed can be checked, the pending release answers
		// the check.
		if ( !pendingDeclined || feedUnavailable ) return true;

		// The caller passes this flag on to SkippedReleasePolicy.FeedCheckIsUserInitiated when it
		// judges the feed release.
		pendingWasDeclined = true;
		return false;
	}

	/// <summary>
	/// Offers a release Velopack downloaded but has not applied, when it is older than the one
	/// that was refused. It must still pass the decline policy.
	/// </summary>
	private static void OfferOlderPending( UpdateManager mgr, SemanticVersion refusedVersion, bool userInitiated, TMessenger caller, ILocator loc ) {
		// Returns quietly when nothing is downloaded or the downloaded asset has no version.
		if ( mgr.UpdatePendingRestart is not { Version: { } pendingOlder } pending ) return;
		// Only a pending package strictly older than the refused version is considered. Equal or
		// newer ones are left alone.
		if ( pendingOlder >= refusedVersion ) return;
		if ( !AcceptVersion( pendingOlder, userInitiated, caller, pending, loc, out _ ) ) return;
		NotifyUpdateReady( caller, userInitiated );
	}

	/// <summary>Reports with whatever error service the app registered, if it has one.</summary>
	private static void ReportError( Exception ex ) {
		var errors = ErrorServiceFactory.Current;
		// The send is not awaited, so its outcome and any failure are not observed here.
		if ( errors != null ) _ = errors.SendAsync( ex );
	}

	/// <summary>
	/// Decides whether <paramref name="version"/> may be offered. The decline policy decides that,
	/// and the skip store is the single source of truth.
	/// </summary>
	/// <returns>
	/// <c>true</c> when the version may be offered. <paramref name="checkFeedAfterReject"/> is
	/// set when a downloaded package was skipped: the caller must look again for a release it can
	/// take instead of returning.
	/// </returns>
	private static bool AcceptVersion( SemanticVersion version, bool userInitiated, TMessenger caller, VelopackAsset? pendingPackage, ILocator loc, out bool checkFeedAfterReject ) {
		checkFeedAfterReject = false;
		var store = SkippedReleaseStore.Active;

		// Decide sees the stored skip record, the version as text, and whether the user asked. Any
		// result other than Download or Skip means the user is asked.
		switch ( SkippedReleasePolicy.Decide( store.Load(), version.ToString(), userInitiated ) ) {
			case SkippedUpdateAction.Download:
				return true;
			case SkippedUpdateAction.Skip:
				DiscardLocalPackage( pendingPackage );
				// Only a rejected downloaded package tells the caller to look in the feed again. A
				// rejected feed release ends the decision.
				checkFeedAfterReject = pendingPackage != null;
				return false;
			default:
				var wantsUpdate = AskToDownload( version, loc );
				// With no dialog the choice stays unmade: nothing is recorded and the version is
				// not taken.
				if ( wantsUpdate == null ) return false;
				if ( wantsUpdate == false ) {
					// No is stored, so later decisions for this version read it from the skip
					// record.
					store.Skip( version );
					DiscardLocalPackage( pendingPackage );
					SendStatus( caller, $"Skipping version {version}.", duration: TimeSpan.FromSeconds( 7 ) );
					checkFeedAfterReject = pendingPackage != null;
					return false;
				}
				// Yes is recorded in the store before the caller downloads.
				store.Allow( version );
				return true;
		}
	}

	/// <summary>Asks whether to download <paramref name="version"/>. Null when there is no dialog.</summary>
	private static bool? AskToDownload( SemanticVersion version, ILocator loc ) {
		bool? accepted = null;
		var dispatcher = Application.Current?.Dispatcher;
		if ( dispatcher == null ) return null;
		// The dialog must run on the UI thread. It runs directly when already there, otherwise
		// through a blocking Invoke so the answer is set before this returns.
		if ( dispatcher.CheckAccess() ) {
			Ask();
		} else {
			dispatcher.Invoke( Ask );
		}
		return accepted;

		void Ask() {
			// The dialog's answer may itself be null, which the caller treats like having no
			// dialog.
			accepted = DialogService.Ask( $"Download version {version}? Choose Yes to download it. Choose No to skip this version. Dorririo will keep skipping {version} until you choose to download it.", loc, "Update Available" );
		}
	}

	/// <summary>
	/// Remembers the release the user is moving away from, so going back lands on the release
	/// they were on.
	/// </summary>
	private static void RememberLeftVersion( SemanticVersion? left, SemanticVersion? target ) {
		// Only a move to a lower version is recorded, such as leaving 2.1.0 for 2.0.3. An unknown
		// version, or a move up or to the same version, is ignored.
		if ( left == null || target == null || left <= target ) return;
		try {
			SkippedReleaseStore.Active.RememberLeftVersion( left );
		} catch ( Exception ex ) {
			// Going back does not depend on this.
			ReportError( ex );
		}
	}

	private static void DiscardLocalPackage( VelopackAsset? asset ) {
		if ( asset == null ) return;
		try {
			var packages = VelopackLocator.Current.PackagesDir;
			// Only the asset's file name is kept, so the path always points directly inside the
			// packages folder.
			var file = Path.GetFileName( asset.FileName );
			if ( string.IsNullOrEmpty( packages ) || string.IsNullOrEmpty( file ) ) return;
			var path = Path.Combine( packages, file );
			if ( File.Exists( path ) ) File.Delete( path );
		}
		catch ( Exception ex ) when ( ex is IOException or UnauthorizedAccessException or InvalidOperationException ) {
			// A skipped version is already remembered. Keeping one unused package is not
			// worth failing the next check.
		}
	}

	/// <summary>The newest full release below the one that is running, or null when there is none to go back to.</summary>
	public static async Task<VelopackAsset?> FindPreviousReleaseAsync() {
		// Under a debugger there is never a previous release.
		if ( Debugger.IsAttached ) return null;
		try {
			var mgr = CreateUpdateManager();
			// Outside an install, or when the running version is unknown, there is nothing to
			// compare against.
			if ( !mgr.IsInstalled || mgr.CurrentVersion == null ) return null;

			var locator = VelopackLocator.Current;
			var channel = locator.Channel;
			// An empty channel falls back to the short name of the running OS.
			if ( channel.IsEmpty() ) channel = VelopackRuntimeInfo.GetOsShortName( VelopackRuntimeInfo.SystemOs );

			// Reads the whole release feed, passing the log, app id, channel, staged user id and
			// latest local full package that the web source takes.
			var releases = await new SimpleWebSource( DefaultUpdateUrl ).GetReleaseFeed(
				locator.Log,
				locator.AppId,
				channel,
				locator.GetOrCreateStagedUserId(),
				locator.GetLatestLocalFullPackage()
			).ConfigureAwait( false );

			// A null feed passes null assets on to the selector.
			return PreviousReleaseSelector.PreviousFullRelease( releases?.Assets, mgr.CurrentVersion );
		}
		catch ( InvalidOperationException ) {
			return null;
		}
	}

	/// <summary>
	/// Moves the install to an earlier release: downloads the full package, remembers the release
	/// being left behind so the update prompt does not immediately offer it again, then restarts
	/// into the earlier one.
	/// </summary>
	public static async Task GoBackToReleaseAsync( VelopackAsset release, ILocator loc ) {
		var caller = loc.Resolve<TMessenger>();
		// Nothing happens under a debugger or for a release without a version. The messenger is
		// resolved first so every later status can use it.
		if ( Debugger.IsAttached || release?.Version == null ) return;

		try {
			var mgr = CreateUpdateManager();
			if ( !mgr.IsInstalled ) {
				SendStatus( caller,
					"Going back a version is available only for the installed app.",
					duration: TimeSpan.FromSeconds( 7 ) );
				return;
			}

			var version = release.Version.ToString();
			_updateStatusMessenger = caller;
			SendStatus( caller, $"Downloading version {version}.",
				duration: TimeSpan.FromMinutes( 2 ) );

			// The chosen earlier release becomes the update target, so the usual download and
			// apply calls install it.
			var update = new UpdateInfo( release, true );
			var lastProgress = -10;
			await mgr.DownloadUpdatesAsync( update, percent => {
				// Coarse increments avoid flooding the status bar.
				if ( percent - lastProgress < 10 && percent < 100 ) return;
				lastProgress = percent;
				var dispatcher = Application.Current?.Dispatcher;
				if ( dispatcher == null ) return;
				_ = dispatcher.InvokeAsync( () =>
					SendStatus( caller, $"Downloading version {version} — {percent}%",
						duration: TimeSpan.FromMinutes( 2 ) ) );
			} );

			// The left version is recorded only after the download succeeds and before
			// ApplyUpdatesAndRestart ends this process.
			RememberLeftVersion( mgr.CurrentVersion, release.Version );
			mgr.ApplyUpdatesAndRestart( update );
		} catch ( Exception ex ) when ( UpdateLockPolicy.IsBenignOverlap( ex ) ) {
			// Going back does not run inside RunAsync, so it logs the held lock itself.
			UpdateLockPolicy.LogSkipped( UpdateLockPolicy.LockHeldMessage, ex );
			SendStatus( caller, UpdateLockPolicy.AlreadyRunningStatus, duration: TimeSpan.FromSeconds( 7 ) );
		} catch ( Exception ex ) when ( UpdateFeedPolicy.IsUnreachable( ex ) ) {
			SendStatus( caller, "Could not download the previous version.", duration: TimeSpan.FromSeconds( 7 ) );
		} catch ( Exception ex ) {
			SendStatus( caller, "Could not go back to the previous version.", true );
			ReportError( ex );
		}
	}

	/// <summary>
	/// Applies a downloaded release and restarts. A pending release the user skipped is not
	/// applied: the skip record decides.
	/// </summary>
	public static void ApplyPendingUpdate() {
		try {
			var mgr = CreateUpdateManager();
			// Without a pending release there is nothing to apply.
			if ( mgr.UpdatePendingRestart is not { Version: { } pendingVersion } pending ) return;

			// Uses the unattended rule, so a pending release is applied only when the decision is
			// Download, and no dialog is shown at restart.
			if ( SkippedReleasePolicy.Decide( SkippedReleaseStore.Active.Load(), pendingVersion.ToString(), userInitiated: false ) != SkippedUpdateAction.Download ) return;

			mgr.ApplyUpdatesAndRestart( pending );
		} catch ( Exception ex ) {
			// Failure is shown only if a check or go-back has already stored a messenger; it is
			// always sent to the error service.
			if ( _updateStatusMessenger != null )
				SendStatus( _updateStatusMessenger, "Could not restart to apply the update.", true );
			ReportError( ex );
		}
	}

	/// <summary>
	/// Tells the documents that a downloaded release is ready to be installed and shows the
	/// "Update ready" status for it.
	/// </summary>
	private static void NotifyUpdateReady( TMessenger caller, bool userInitiated ) {
		var dispatcher = Application.Current?.Dispatcher;
		// Without an Application the announcement runs on the calling thread. Otherwise it runs on
		// the UI thread, and this waits for it.
		if ( dispatcher == null || dispatcher.CheckAccess() ) {
			Announce();
		} else {
			dispatcher.Invoke( Announce );
		}

		void Announce() {
			// The ready message is always sent, even when the status line is suppressed.
			caller.Send( new UpdateReadyMessage() );

			// An unattended check shows the status only once.
			if ( !userInitiated && _updateReadyAnnounced ) return;
			_updateReadyAnnounced = true;

			SendStatus( caller, "Update ready — click the sparkle to restart.", false,
				TimeSpan.FromMinutes( 10 ) );
		}
	}

	private static void SendStatus( TMessenger caller, string description, bool error = false,
		TimeSpan? duration = null ) {
		// A status without a duration stays for five seconds.
		caller.Send( new StatusUpdateMessage { Description = description, Error = error, Duration = duration ?? TimeSpan.FromSeconds( 5 ) } );
	}

	public static Version GetPackageVersion() {
		try {
			// Prefers the installed package's version, cut to three parts. Outside an install, or
			// on any failure, the file version is used instead.
			var current = CreateUpdateManager().CurrentVersion;
			if ( current != null )
				return new Version( current.Major, current.Minor, current.Patch );
		} catch {
			// Ignore and fall back to the assembly version.
		}

		return GetThisAssemblyVersion();
	}

	public static string GetDotNetInfo() {
		var libDotNetCoreFileInfo = new FileInfo( typeof( string ).Assembly.Location );
		var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
		// There is no entry assembly when the process was not started from managed code, which
		// gives the unknown text.
		if ( entryAssembly == default( System.Reflection.Assembly ) )
			return ".NET Framework - Unknown deployment";

		var applicationFileInfo = new FileInfo( entryAssembly.Location );
		if ( libDotNetCoreFileInfo.Directory == null || applicationFileInfo.Directory == null )
			return ".NET Framework - Unknown deployment";

		// A self-contained deployment is recognised by the runtime's core library sitting in the
		// same folder as the entry assembly.
		var selfContained = libDotNetCoreFileInfo.DirectoryName == applicationFileInfo.DirectoryName;
		var dotnetInfo = ".NET Framework - ";
		if ( selfContained )
			dotnetInfo += "Self Contained Deployment";
        else
	        dotnetInfo += "Framework Dependent Deployment";

        return dotnetInfo;
	}

	[SuppressMessage( "Globalization", "CA1307:Specify StringComparison for clarity" )]
	public static string GetDotNetRuntimeInfo() {
        // Empty when there is no entry assembly or it carries no informational version attribute.
        return System.Reflection.Assembly.GetEntryAssembly()
	        ?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
	        ?.InformationalVersion ?? string.Empty;
	}
}
