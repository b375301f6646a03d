/*
 * Three enums that name a focused commit's outcome, a close result and a close choice.
 */
namespace Dorririo.UI.Components;

public enum FocusedCommitOutcome
{
    Committed,
    Failed,
}

public enum FocusedCommitCloseResult
{
    Committed,
    DiscardAndClose,
    Canceled,
}

public enum FocusedCommitCloseChoice
{
    Retry,
    DiscardAndClose,
    Cancel,
}
