/*
 * Checks that TaskEditDraft.Apply writes a captured draft's steps back onto a web task row in the
 * draft's order, including a step inserted only in the draft.
 */
using Cards.Documents;
using DorriRio.Blazor;
using Dorririo.UI.Tasks;

namespace DorriRio.Tests.Tasks;

/// <summary>
/// The task dialog's draft (TaskEditDraft) applied to a web task row.
/// </summary>
public class TaskEditDraftTests
{
    [Fact]
    public void Steps_reordered_or_inserted_in_the_draft_are_applied_in_the_drafts_order()
    {
        var task = new TaskItem { Description = "Weld frame" };
        task.Steps.Add(new TaskStep { Description = "A" });
        task.Steps.Add(new TaskStep { Description = "B" });
        var row = new WebTaskRow(task, null!);

        var draft = TaskEditDraft.Capture(row);
        draft.Steps.Reverse();
        // Reversing A, B gives B, A; inserting C at index 1 gives B, C, A.
        draft.Steps.Insert(1, new TaskStep { Description = "C" });
        draft.Apply(row);

        Assert.Equal(["B", "C", "A"], row.Steps.Select(step => step.Description));
    }
}
