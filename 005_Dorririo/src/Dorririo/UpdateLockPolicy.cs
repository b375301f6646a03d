/*
 * Keeps update work in this process to one run at a time with a single-slot semaphore. It also
 * turns Velopack's lock-held failure into an outcome rather than an error. RunAsync takes the gate
 * without waiting, runs the check and always releases the gate. Code that takes the gate with
 * TryEnterAsync itself must pair it with Exit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Velopack.Exceptions;
using Velopack.Locators;
using Velopack.Logging;

namespace Dorririo;

/// <summary>
/// Serializes update checks inside this process and treats Velopack's update lock being held
/// as a skipped check.
/// </summary>
public static class UpdateLockPolicy {

	public const string AlreadyRunningMessage = "Skipped update check because one is already running.";
	public const string LockHeldMessage = "Skipped update check because another update already holds the lock.";
	public const string AlreadyRunningStatus = "An update check is already running.";

	/// <summary>
	/// There is a single slot, so a second caller is turned away rather than queued.
	/// </summary>
	private static readonly SemaphoreSlim Gate = new( 1, 1 );

	/// <summary>Takes the gate without waiting.</summary>
	/// <returns><c>false</c> when another update is already running in this process.</returns>
	public static Task<bool> TryEnterAsync()
		=> Gate.WaitAsync( 0 );

	/// <summary>
	/// Must follow only a successful TryEnterAsync. Releasing past the cap of one throws
	/// SemaphoreFullException.
	/// </summary>
	public static void Exit()
		=> Gate.Release();

	/// <summary>Runs <paramref name="check"/> only when no other check has the gate, and normalizes skip outcomes.</summary>
	public static async Task<UpdateCheckOutcome> RunAsync( Func<Task> check ) {
		if ( !await TryEnterAsync() ) {
			LogSkipped( AlreadyRunningMessage );
			return UpdateCheckOutcome.AlreadyRunning;
		}

		try {
			// Exceptions other than a held lock still propagate to the caller, after the gate is
			// released.
			await check();
			return UpdateCheckOutcome.Finished;
		} catch ( Exception ex ) when ( IsBenignOverlap( ex ) ) {
			LogSkipped( LockHeldMessage, ex );
			return UpdateCheckOutcome.LockHeld;
		} finally {
			Exit();
		}
	}

	/// <summary>True when Velopack reports overlapping update work that another attempt can safely retry.</summary>
	public static bool IsBenignOverlap( Exception ex )
		=> ex is AcquireLockFailedException;

	/// <summary>Writes skip diagnostics without throwing; falls back to trace when Velopack's log path is unset.</summary>
	public static void LogSkipped( string message, Exception? ex = null ) {
		// Uses Velopack's log when a locator is set and has one, otherwise Trace.
		if ( VelopackLocator.IsCurrentSet ) {
			var log = VelopackLocator.Current.Log;
			if ( log != null ) {
				if ( ex == null ) log.Info( message );
				else log.Info( ex, message );
				return;
			}
		}

		if ( ex == null ) Trace.TraceInformation( message );
		else Trace.TraceInformation( "{0} {1}", message, ex.Message );
	}
}
