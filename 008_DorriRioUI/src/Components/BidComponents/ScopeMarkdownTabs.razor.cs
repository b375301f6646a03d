/*
 * Edits the scope or exclusions markdown of one IJobScope item in three tabs, Main, Header and
 * Footer. ForExclusions chooses which text set every section reads and writes. Each tab hosts a
 * ScopeMarkdownEditor built by Editor, which reads through BidScopeMarkdown, writes each edit back
 * into the item and then raises Edited, leaving saving to the parent. Snippets are loaded once, on
 * the first parameter pass that has a Locator, and filtered for the current mode when each editor
 * is built. The item's AutoCombineScope flag decides which tabs are enabled, which sections are
 * read-only and whether search is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Calteto.Repository;

namespace Dorririo.UI.Components.BidComponents
{
    public class ScopeMarkdownTabs : ComponentBase
    {
        [Parameter]
        public IJobScope? Item { get; set; }

        [Parameter]
        public bool ForExclusions { get; set; }

        [Parameter]
        public ILocator? Locator { get; set; }

        [Parameter]
        public EventCallback Edited { get; set; }

        [Parameter]
        public EventCallback<ScopeMarkdownSearch> SearchRequested { get; set; }

        [Parameter]
        public string? EditorStyle { get; set; }

        /// <summary>
        /// Set before the await so a parameter pass during the load does not start a second fetch;
        /// it also stays true after a failure, so the fetch is not retried.
        /// </summary>
        private bool _snippetsLoaded;
        private List<scopeSnippet> _snippets = new();

        protected override async Task OnParametersSetAsync()
        {
            // With no Locator the flag stays false, so a later pass that supplies one still
            // triggers the load.
            if (_snippetsLoaded || Locator == null)
                return;

            _snippetsLoaded = true;
            try
            {
                var snippets = await Locator.Current.Resolve<ScopeSnippetService>().GetScopeSnippets();
                // A null result from the service becomes an empty list.
                _snippets = snippets?.ToList() ?? new List<scopeSnippet>();
            }
            catch
            {
                // Any load error leaves the editors working with no snippets instead of failing
                // the component.
                _snippets = new List<scopeSnippet>();
            }
        }

        /// <summary>
        /// Evaluated on each access, so a change to ForExclusions after loading re-filters the same
        /// list without fetching again.
        /// </summary>
        private IEnumerable<scopeSnippet> Filtered
            => _snippets.Where(s => BidScopeMarkdown.MatchesSnippet(s, forScope: !ForExclusions, forExclusions: ForExclusions));

        private RenderFragment Editor(BidScopeSection section) => builder =>
        {
            if (Item is null) return;
            // The local copy makes the MarkupChanged callback write to the item that was rendered,
            // even if Item is replaced before the edit arrives.
            var item = Item;
            builder.OpenComponent<ScopeMarkdownEditor>(0);
            builder.AddAttribute(1, nameof(ScopeMarkdownEditor.Header), BidScopeMarkdown.SectionHeader(ForExclusions, section));
            builder.AddAttribute(2, nameof(ScopeMarkdownEditor.Markup), BidScopeMarkdown.Read(item, ForExclusions, section) ?? string.Empty);
            builder.AddAttribute(3, nameof(ScopeMarkdownEditor.MarkupChanged), EventCallback.Factory.Create<string>(this, value => OnMarkup(item, section, value)));
            builder.AddAttribute(4, nameof(ScopeMarkdownEditor.IsReadOnly), BidScopeMarkdown.IsSectionReadOnly(item.AutoCombineScope, section));
            builder.AddAttribute(5, nameof(ScopeMarkdownEditor.ShowToolbar), true);
            builder.AddAttribute(6, nameof(ScopeMarkdownEditor.ShowLeftBar), true);
            builder.AddAttribute(7, nameof(ScopeMarkdownEditor.AutoCombine), item.AutoCombineScope);
            builder.AddAttribute(8, nameof(ScopeMarkdownEditor.AutoCombineChanged), EventCallback.Factory.Create<bool>(this, OnAutoCombine));
            builder.AddAttribute(9, nameof(ScopeMarkdownEditor.ShowSearch), item.AutoCombineScope);
            builder.AddAttribute(10, nameof(ScopeMarkdownEditor.ForExclusions), ForExclusions);
            builder.AddAttribute(11, nameof(ScopeMarkdownEditor.Snippets), Filtered);
            builder.AddAttribute(12, nameof(ScopeMarkdownEditor.SearchRequested), SearchRequested);
            // Combines item identity, mode and section, for example "42-ex-Footer" for item Id 42
            // in exclusions mode, so that each item and section gets its own editor key.
            builder.AddAttribute(13, "EditorKey", $"{ItemKey(item)}-{(ForExclusions ? "ex" : "sc")}-{section}");
            if (!string.IsNullOrEmpty(EditorStyle))
                builder.AddAttribute(14, "Style", EditorStyle);
            builder.CloseComponent();
        };

        private async Task OnMarkup(IJobScope item, BidScopeSection section, string value)
        {
            // Write changes the item in place, and Edited carries no value, so the parent sees the
            // edit only by reading the item.
            BidScopeMarkdown.Write(item, ForExclusions, section, value);
            await Edited.InvokeAsync();
        }

        private async Task OnAutoCombine(bool value)
        {
            // With no item the flag is not stored, but Edited still fires.
            if (Item != null)
                Item.AutoCombineScope = value;
            await Edited.InvokeAsync();
        }

        private static string ItemKey(IJobScope item)
            => item is IHaveId haveId && !string.IsNullOrEmpty(haveId.Id) ? haveId.Id : item.GetHashCode().ToString();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no item only a prompt is shown, such as "Select an item to edit exclusions." in
            // exclusions mode.
            if (Item is null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddAttribute(1, "Typo", Typo.body2);
                builder.AddAttribute(2, "Class", "pa-2");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(4, "Select an item to edit ");
                    content.AddContent(5, ForExclusions ? "exclusions" : "scope");
                    content.AddContent(6, ".");
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudTabs>(7);
            builder.AddAttribute(8, "Outlined", true);
            builder.AddAttribute(9, "Rounded", true);
            builder.AddAttribute(10, "Border", true);
            builder.AddAttribute(11, "Class", "scope-md-tabs");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(13);
                // Main is never disabled; Header and Footer are enabled or disabled by
                // IsSectionEnabled from the item's auto-combine flag.
                tabs.AddAttribute(14, "Text", BidScopeMarkdown.SectionTitle(ForExclusions, BidScopeSection.Main));
                tabs.AddAttribute(15, "ChildContent", (RenderFragment)(panel => panel.AddContent(16, Editor(BidScopeSection.Main))));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(18);
                tabs.AddAttribute(19, "Text", BidScopeMarkdown.SectionTitle(ForExclusions, BidScopeSection.Header));
                tabs.AddAttribute(20, "Disabled", !BidScopeMarkdown.IsSectionEnabled(Item.AutoCombineScope, BidScopeSection.Header));
                tabs.AddAttribute(21, "ChildContent", (RenderFragment)(panel => panel.AddContent(22, Editor(BidScopeSection.Header))));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(24);
                tabs.AddAttribute(25, "Text", BidScopeMarkdown.SectionTitle(ForExclusions, BidScopeSection.Footer));
                tabs.AddAttribute(26, "Disabled", !BidScopeMarkdown.IsSectionEnabled(Item.AutoCombineScope, BidScopeSection.Footer));
                tabs.AddAttribute(27, "ChildContent", (RenderFragment)(panel => panel.AddContent(28, Editor(BidScopeSection.Footer))));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
