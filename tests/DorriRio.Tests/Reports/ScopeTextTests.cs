/*
 * Checks how RTFService.CombinedScopes builds a bid group's scope text from its parts, and how
 * ScopeMarkup.JoinMarkdown joins pieces of text. StairGroup stores a group and three parts in a
 * repository backed by the fake save service. The part with sortNumber 1 comes before sortNumber
 * 2, and the inactive part never appears. The [quan] and [description] tags in a part's scope are
 * filled here with its quan of 2 and its mark S1.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Reports;

public class ScopeTextTests
{
    // A bid group with three parts: two active, sorted by sortNumber, and one inactive.
    static (ILocator loc, bidGroup group) StairGroup(bool autoCombine)
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
        var rep = loc.Repository();
        // Each document gets an id before StoreItem, so the parts can point at the group through
        // parentId.
        T Store<T>(T doc) where T : class, IDocument
        {
            doc.SetNewId();
            return rep.StoreItem(doc);
        }
        var group = Store(new bidGroup { AutoCombineScope = autoCombine, PreScope = "Furnish and install:\n", PostScope = "Per drawings.\n", Scope = "Miscellaneous metals\n" });
        Store(new bidPart { parentId = group.Id, sortNumber = 2, quan = 2, mark = "S1", Scope = "[quan] stairs [description]\n" });
        Store(new bidPart { parentId = group.Id, sortNumber = 1, Scope = "Guardrail\n" });
        Store(new bidPart { parentId = group.Id, sortNumber = 3, IsActive = false, Scope = "Gate\n" });
        return (loc, group);
    }

    [Fact]
    public void An_auto_combining_group_joins_its_pre_text_children_and_post_text_into_its_scope()
    {
        var (loc, group) = StairGroup(autoCombine: true);

        var pieces = new RTFService(loc).CombinedScopes(group);

        // The result is the pre text, then the active parts in sort order, then the post text. It
        // replaces the group's own Scope, which drops the original group text.
        const string combined = "Furnish and install:\nGuardrail\n2 stairs S1\nPer drawings.\n";
        Assert.Equal(combined, Assert.Single(pieces));
        Assert.Equal(combined, group.Scope);
        Assert.False(group.IsScopeEmpty);
    }

    [Fact]
    public void A_manual_group_keeps_its_own_scope_first_and_each_active_child_after_it()
    {
        var (loc, group) = StairGroup(autoCombine: false);

        var pieces = new RTFService(loc).CombinedScopes(group);

        // Without auto-combining, the group's own scope is the first piece, and the pre and post
        // texts are not used.
        Assert.Equal(new[] { "Miscellaneous metals\n", "Guardrail\n", "2 stairs S1\n" }, pieces);
    }

    [Fact]
    public void Pieces_without_a_closing_line_break_are_joined_on_separate_lines()
    {
        // The first piece lacks a closing newline, so one is added and the pieces never run
        // together on one line.
        Assert.Equal("Guardrail\n2 stairs\n", ScopeMarkup.JoinMarkdown(new[] { "Guardrail", "2 stairs\n" }));
    }
}
