/*
 * Checks a three-way merge of a document: Remember stores the base copy, the local document is
 * then edited, and MergeDocuments compares it with another copy field by field against that base.
 * A field changed on one side only takes that side's value, while a field changed on both sides to
 * different values becomes a conflict that the caller settles with Apply. CopyOnto then writes the
 * merged result onto the local document. Remember must run before the local edit, or the edit
 * would count as part of the base.
 */
using Calteto.Repository;
using Cards.Documents;

namespace DorriRio.Tests.Documents;

public class ThreeWayMergeTests
{
    static jobPin Pin(string id, string job, string user) => new() { Id = id, jobId = job, userId = user };

    [Fact]
    public void Edits_to_different_fields_merge_and_copy_onto_the_local_document()
    {
        var mine = Pin("jobPin~1", "job~1", "user~1");
        DocumentEditBase.Remember(mine);
        mine.jobId = "job~2";
        var theirs = Pin("jobPin~1", "job~1", "user~2");

        // Mine changed jobId and theirs changed userId, so each side's change is taken with no
        // conflict.
        var result = DocumentThreeWayMerge.MergeDocuments(mine, theirs);

        Assert.Empty(result.Conflicts);
        DocumentThreeWayMerge.CopyOnto(mine, result.Document);
        Assert.Equal("job~2", mine.jobId);
        Assert.Equal("user~2", mine.userId);
    }

    [Fact]
    public void The_same_field_changed_on_both_sides_is_a_conflict_the_caller_resolves()
    {
        var mine = Pin("jobPin~2", "job~1", "user~1");
        DocumentEditBase.Remember(mine);
        mine.jobId = "job~mine";
        var theirs = Pin("jobPin~2", "job~theirs", "user~1");

        // Both sides changed jobId away from "job~1" to different values, which gives exactly one
        // conflict.
        var result = DocumentThreeWayMerge.MergeDocuments(mine, theirs);

        var conflict = Assert.Single(result.Conflicts);
        Assert.Contains("job~mine", conflict.MineText);
        Assert.Contains("job~theirs", conflict.TheirsText);

        // Taking their side for the conflict's path puts "job~theirs" into the merged document.
        result.Apply(conflict.Path, takeMine: false);
        DocumentThreeWayMerge.CopyOnto(mine, result.Document);
        Assert.Equal("job~theirs", mine.jobId);
    }

    [Fact]
    public void A_field_changed_only_locally_keeps_the_local_value()
    {
        var mine = Pin("jobPin~3", "job~1", "user~1");
        DocumentEditBase.Remember(mine);
        mine.userId = "user~9";

        // Their copy equals the base, so the local change to userId wins.
        var result = DocumentThreeWayMerge.MergeDocuments(mine, Pin("jobPin~3", "job~1", "user~1"));

        Assert.Empty(result.Conflicts);
        DocumentThreeWayMerge.CopyOnto(mine, result.Document);
        Assert.Equal("user~9", mine.userId);
    }
}
