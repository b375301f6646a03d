namespace Dorririo.UI.Shell;

/// <summary>
/// Chooses where quick search's flags come from. Durable settings win whenever
/// the host supplied them; otherwise the document's own flags are used.
/// </summary>
public static class QuickSearchFlagSelection
{
    /// <summary>
    /// Resolve the effective flags. Non-null <paramref name="durable"/> wins
    /// and is not written back; otherwise the document's flags are used and
    /// may be written to the durable settings file.
    /// </summary>
    public static QuickSearchFlagDecision Resolve(
        QuickSearchSettings? durable,
        QuickSearchSettings documentFlags)
    {
        // Any non-null durable object wins, even one equal to the defaults, since only null marks
        // settings as absent.
        if (durable is not null)
        {
            return new QuickSearchFlagDecision(durable, false);
        }

        // The document's flags may seed the durable file only when none exists, so an existing
        // file is never replaced.
        return new QuickSearchFlagDecision(documentFlags, true);
    }
}

/// <summary>
/// The flags to use, and whether the caller may persist them to the durable
/// settings file. <see cref="WriteDurableFile"/> is false whenever the host
/// supplied durable settings, so the app's own file is never overwritten by a
/// document's flags.
/// </summary>
public readonly record struct QuickSearchFlagDecision(QuickSearchSettings Flags, bool WriteDurableFile);
