using System.Diagnostics;
using System.IO;
using Cards.Documents;
using Microsoft.Win32;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Windows auto-start for the silent assignment listener.
/// </summary>
internal static class AssignmentListenerRegistration
{
    /// <summary>
    /// Registers the per-user Run key so the listener starts after sign-in and starts it now
    /// when it is not already running. No-op on non-Windows hosts.
    /// </summary>
    public static void Install()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            // The Run key is written first so the listener starts at next sign-in even if starting
            // it now fails.
            RegisterRunKey();
            StartIfNeeded();
        }
        catch (Exception)
        {
            // Best effort — the interactive app still works without background checks.
        }
    }

    /// <summary>
    /// Removes the Run entry and asks a resident listener to stop before an update replaces
    /// DorriRio.exe. No-op on non-Windows hosts.
    /// </summary>
    public static void Uninstall()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            // The listener is stopped before the Run value is deleted, so it has released the exe
            // when this returns.
            StopForUpdate();
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
            // A missing value is not an error, so calling this twice is harmless.
            key?.DeleteValue("Dorririo Assignment Listener", throwOnMissingValue: false);
        }
        catch (Exception)
        {
            // Best effort — never block app startup or updates.
        }
    }

    /// <summary>
    /// Requests the resident listener to stop and waits until the per-user mutex is released.
    /// Velopack must not replace DorriRio.exe while the listener is still running.
    /// </summary>
    public static void StopForUpdate()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            // Opening the named event creates it if no listener exists; setting it then is
            // ignored, because Run clears stale signals.
            using var exitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ExitEventName);
            exitEvent.Set();
            using var mutex = new Mutex(false, MutexName);
            try
            {
                // Taking the mutex proves the listener has exited; it is released at once so a new
                // listener can start. After 20 seconds this gives up silently.
                if (mutex.WaitOne(TimeSpan.FromSeconds(20)))
                    mutex.ReleaseMutex();
            }
            catch (AbandonedMutexException)
            {
                // Previous process exited without releasing; safe to continue.
            }
        }
        catch (Exception)
        {
            // Best effort — startup install can retry later.
        }
    }

    /// <summary>
    /// Runs the listener once at launch time, then every 60 seconds while the mutex is held.
    /// This is the silent background process behind the Run key.
    /// </summary>
    public static void Run()
    {
        if (!OperatingSystem.IsWindows())
            return;

        var held = false;
        var mutex = new Mutex(false, MutexName);
        try
        {
            try
            {
                // A zero timeout never blocks: a second launch returns at once instead of queuing
                // behind the owner.
                held = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                held = true; // previous listener exited without releasing
            }
            if (!held)
                return; // another listener owns the mutex — idempotent start

            using var exitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ExitEventName);
            // Ignore any stale signal from a previous listener — only our own Uninstall/StopForUpdate
            // may end this process.
            exitEvent.WaitOne(0);

            do
            {
                try
                {
                    // Each check runs synchronously on a pool thread so the loop never overlaps
                    // two checks.
                    Task.Run(CheckOnceAsync).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    // One bad check must never end the silent listener.
                }
            }
            while (!exitEvent.WaitOne(PollInterval));
        }
        finally
        {
            if (held)
            {
                // Release can throw if the mutex is not owned by this thread; it is ignored so
                // Dispose still runs.
                try { mutex.ReleaseMutex(); }
                catch (ApplicationException) { }
            }
            mutex.Dispose();
        }
    }

    private static void RegisterRunKey()
    {
        var exe = ResolveExePath();
        if (string.IsNullOrWhiteSpace(exe))
            return;

        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath, writable: true);
        if (key is null)
            return;
        key.SetValue("Dorririo Assignment Listener", AssignmentListenerLaunch.FormatRunCommand(exe));
    }

    private static void StartIfNeeded()
    {
        var exe = ResolveExePath();
        if (string.IsNullOrWhiteSpace(exe))
            return;
        // Only one listener per user: a held mutex means one is already resident.
        if (ListenerIsRunning())
            return;

        var startInfo = new ProcessStartInfo
        {
            FileName = exe,
            Arguments = "--assignment-listener",
            WorkingDirectory = Path.GetDirectoryName(exe) ?? "",
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        Process.Start(startInfo);
    }

    private static bool ListenerIsRunning()
    {
        using var mutex = new Mutex(false, MutexName);
        var held = false;
        try
        {
            try
            {
                held = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                held = true;
            }
            // True when another process holds the mutex; if this call took it, it is released in
            // finally so the real listener can still start.
            return !held;
        }
        finally
        {
            if (held)
            {
                try { mutex.ReleaseMutex(); }
                catch (ApplicationException) { }
            }
        }
    }

    internal static string? ResolveExePath()
    {
        // ProcessPath can be null, so the exe next to the app's base directory is the fallback.
        if (!string.IsNullOrWhiteSpace(Environment.ProcessPath))
            return Environment.ProcessPath;
        return Path.Combine(AppContext.BaseDirectory, "DorriRio.exe");
    }

    private static async Task CheckOnceAsync()
    {
        // The JSON options are registered on every check, before any document is read.
        GenericsService.RegisterDocumentJsonOptions(CosmosJsonOptions.Create());
        var directory = AssignmentListenerLaunch.DefaultStateDirectory();
        var source = new HttpAssignmentSource();
        // Each user gets their own state file under the shared directory, so seen assignments are
        // tracked per user.
        AssignmentWatchStore StoreFor(string userId) =>
            new(AssignmentListenerLaunch.StateFilePath(directory, userId));

        await AssignmentListenerCycle.RunAsync(source, StoreFor, WindowsAssignmentToast.Show);
    }

    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>Single named mutex — idempotent listener start.</summary>
    private const string MutexName = @"Local\Dorririo.AssignmentListener";

    /// <summary>Named event — signalled on Velopack update so the resident listener releases its mutex.</summary>
    private const string ExitEventName = @"Local\Dorririo.AssignmentListener.Exit";

    /// <summary>Every 60 seconds while the listener runs.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(60);
}
