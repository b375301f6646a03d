/*
 * Wraps one calculation and reads or writes either its scope text or its exclusions text, chosen
 * once by the exclusions flag. Getters run the stored text through ScopeMarkup to get HTML or
 * markdown, then through FilledScope, which replaces scope-variable tokens with the calculation's
 * values. Setters store markdown, converting from HTML first when needed. Properties cast _calc to
 * ITextScope, IJobScope or IIsActive, so a calculation lacking the interface a property uses
 * throws InvalidCastException. OrderedChildren reads a precomputed parent-to-children map when one
 * is supplied and queries loc otherwise.
 */
using Cards.Documents;
using Calteto.Repository;
using System.Text;

namespace Cards.Services;
public record ScopeGetter
{
    ICalculation _calc;
    bool _exclusions;
    Calteto.Repository.ILocator loc;

    /// <summary>
    /// Children keyed by parent Id, set only through ChildrenByParent's init; when it is null,
    /// OrderedChildren goes to loc.
    /// </summary>
    readonly IReadOnlyDictionary<string, IReadOnlyList<ICalculation>>? cc;

    public ScopeGetter(ICalculation js, Calteto.Repository.ILocator loc, bool exclusions = false)
    {
        _calc = js;
        _exclusions = exclusions;
        this.loc = loc;
    }

    public bool Exclusions => _exclusions;
    public ICalculation Calculation { get => _calc; init => _calc = value; }

    public string Html
    {
        get => _exclusions
            ? FilledScope(ScopeMarkup.ToHtml(((ITextScope)_calc).Exclusions))
            : FilledScope(ScopeMarkup.ToHtml(((ITextScope)_calc).Scope));
        set
        {
            // The stored form is markdown, so HTML is converted before it is saved, and the Html
            // getter converts back on each read.
            string markdown = ScopeMarkup.ToMarkdown(value);

            if (_exclusions)
            {
                ((ITextScope)_calc).Exclusions = markdown;
            }
            else
            {
                ((ITextScope)_calc).Scope = markdown;
            }
        }
    }

    public string Markdown
    {
        // Runs the stored text through ToMarkdown before filling tokens, so the result is
        // normalized markdown.
        get => FilledScope(ScopeMarkup.ToMarkdown(_exclusions ? ((ITextScope)_calc).Exclusions : ((ITextScope)_calc).Scope));
        set
        {
            if (_exclusions)
            {
                ((ITextScope)_calc).Exclusions = value;
            }
            else
            {
                ((ITextScope)_calc).Scope = value;
            }
        }
    }

    /// <summary>
    /// The Pre and Post variants read IJobScope's separate pre and post fields, choosing between
    /// scope and exclusions by the same flag.
    /// </summary>
    public string PreMarkdown => FilledScope(ScopeMarkup.ToMarkdown(_exclusions ? ((IJobScope)_calc).PreExclusions : ((IJobScope)_calc).PreScope));
    public string PostMarkdown => FilledScope(ScopeMarkup.ToMarkdown(_exclusions ? ((IJobScope)_calc).PostExclusions : ((IJobScope)_calc).PostScope));

    public string PreHtml => _exclusions
            ? FilledScope(ScopeMarkup.ToHtml(((IJobScope)_calc).PreExclusions))
            : FilledScope(ScopeMarkup.ToHtml(((IJobScope)_calc).PreScope));

    public string PostHtml => _exclusions
            ? FilledScope(ScopeMarkup.ToHtml(((IJobScope)_calc).PostExclusions))
            : FilledScope(ScopeMarkup.ToHtml(((IJobScope)_calc).PostScope));

    public string? FilledScope(string? html)
    {
        // Without a calculation there are no values to substitute, so the text is returned
        // untouched.
        if (_calc == null) return html;
        if (html == null) return null;
        StringBuilder sb = new StringBuilder(html);

        //quantity
        sb = sb.Replace(ScopeVariables.Quantity.Token,
                                   $"{_calc.GetQuan(loc)}");

        // With no Calculation the Total token stays in the text; otherwise it becomes the total
        // formatted as currency for the current culture.
        if (_calc.Calculation != null)
        {
            sb = sb.Replace(ScopeVariables.Total.Token, $"{_calc.Calculation.Total:C}");
        }

        // Groups and parts fill Reference and ReferenceLong with the same reference value and
        // Description with mark; any other calculation type leaves these tokens and Notes
        // unreplaced.
        switch (_calc)
        {
            case baseGroup group:
                sb = sb.Replace(ScopeVariables.Reference.Token, group.reference);
                sb = sb.Replace(ScopeVariables.ReferenceLong.Token, group.reference);
                sb = sb.Replace(ScopeVariables.Notes.Token, group.notes);
                sb = sb.Replace(ScopeVariables.Description.Token, group.mark);
                break;
            case basePart part:
                sb = sb.Replace(ScopeVariables.Reference.Token, part.reference);
                sb = sb.Replace(ScopeVariables.ReferenceLong.Token, part.reference);
                sb = sb.Replace(ScopeVariables.Notes.Token, part.notes);
                sb = sb.Replace(ScopeVariables.Description.Token, part.mark);
                break;
        }

        return sb.ToString();
    }

    public ICalculation? Parent => _calc.Parent(loc) as ICalculation;
    public ICalculation? AutoScopeParent => _calc.AutoScopeParent(loc);

    /// <summary>
    /// Write-only; it sets IsExclusionsEmpty or IsScopeEmpty depending on the flag.
    /// </summary>
    public bool IsEmpty
    {
        set
        {
            if (_exclusions)
            {
                ((IJobScope)_calc).IsExclusionsEmpty = value;
            }
            else
            {
                ((IJobScope)_calc).IsScopeEmpty = value;
            }
        }
    }

    public bool NewLine => _exclusions ? ((IJobScope)_calc).NewLineExclusions : ((IJobScope)_calc).NewLine;
    public bool Paragraph => _exclusions ? ((IJobScope)_calc).NewParagraphExclusions : ((IJobScope)_calc).NewParagraph;
    public bool IsActive => ((IIsActive)_calc).IsActive;
    public bool AutoCombineScope => ((IJobScope)_calc).AutoCombineScope;

    public void ConvertToHtmlScope() => _calc.ConvertToHtmlScope();

    public DocumentSet<ICalculation> CalcChildren => _calc.CalcChildren(loc);

    public IReadOnlyDictionary<string, IReadOnlyList<ICalculation>>? ChildrenByParent { get => cc; init => cc = value; }

    public IEnumerable<ICalculation> OrderedChildren()
    {
        if (cc != null)
        {
            string? id = _calc.Id;
            // With a map present, a calculation that has no Id or no entry gets an empty list and
            // is not looked up through loc.
            if (!string.IsNullOrEmpty(id) && cc.TryGetValue(id, out var list))
            {
                // Lists from the map are returned in their stored order, without sorting.
                return list;
            }

            return Array.Empty<ICalculation>();
        }

        // The set is disposed when the method returns, so ToList materializes the children, sorted
        // ascending by sortNumber, before that happens.
        using var docSet = _calc.CalcChildren(loc);
        return docSet.OrderBy(c => c.sortNumber).ToList();
    }
}
