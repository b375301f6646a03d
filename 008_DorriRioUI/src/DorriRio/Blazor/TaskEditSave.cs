namespace DorriRio.Blazor;

/// <summary>The pure half of the task edit dialog's save button.</summary>
public static class TaskEditSave
{
    public const string FailedMessage = "Could not save this task. Your edits are still here.";

    /// <param name="saved">Whether the save actually wrote the task.</param>
    public static Outcome After(bool saved) => saved
        ? new Outcome(Close: true, Error: null, Fault: null)
        : new Outcome(Close: false, Error: FailedMessage, Fault: null);

    /// <summary>
    /// Runs the save and folds both a false result and a thrown exception into an Outcome that
    /// keeps the dialog open, so a failed save never discards the user's edits.
    /// </summary>
    public static async Task<Outcome> Finish(Func<Task<bool>> save)
    {
        try
        {
            return After(await save());
        }
        catch (Exception fault)
        {
            // The exception is returned rather than rethrown; the caller decides whether to log
            // it, while the user sees the same message as for a false save.
            return new Outcome(Close: false, Error: FailedMessage, Fault: fault);
        }
    }

    /// <param name="Close">Whether the dialog may close.</param>
    /// <param name="Error">The message the dialog shows, when a save produced one.</param>
    /// <param name="Fault">An exception a save threw.</param>
    public readonly record struct Outcome(bool Close, string? Error, Exception? Fault);
}
