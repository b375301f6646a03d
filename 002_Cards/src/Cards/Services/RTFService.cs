/*
 * Builds combined scope and exclusion text for a tree of calculations, and merges RTF and HTML
 * fragments using the DevExpress rich edit document server. The public Combined and FastCombined
 * entry points wrap a calculation in a ScopeGetter that carries a parent-to-children index, then
 * recurse over the children to gather ordered markup fragments. Auto-combining nodes join their
 * pre text, descendant fragments and post text into one markdown string and store it back on the
 * node. Manual nodes emit their own markup followed by their descendants' fragments as separate
 * entries. The static helpers convert between RTF and HTML and test whether stored scope text has
 * any visible content.
 */
using DevExpress.XtraRichEdit;
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Calteto.Repository;
using Calteto.Tools;
using Cards;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Export;

namespace Cards.Services
{
    public class RTFService
    {
        /// <summary>
        /// Supplies the document caches that BuildChildIndex reads.
        /// </summary>
        private ILocator loc;
        /// <summary>
        /// Target document for CombineHTML2; it is cleared at the start of each call and reused
        /// across calls.
        /// </summary>
        private RichEditDocumentServer docserv = new RichEditDocumentServer();
        /// <summary>
        /// Scratch document for CombineHTML2 that holds one fragment at a time; calls on one
        /// instance share both servers, so they must not overlap.
        /// </summary>
        private RichEditDocumentServer tempdocserv = new RichEditDocumentServer();
        /// <summary>
        /// Shared by every instance and passed to each HTML export in CombineHTML and CombineHTML2.
        /// </summary>
        private static BareUriProvider uri = new BareUriProvider();
        public RTFService(ILocator loc)
        {
            this.loc = loc;
        }

        /// <summary>
        /// The scope and exclusion entry points differ only in the boolean they pass to
        /// ScopeGetter.
        /// </summary>
        public Queue<string> CombinedScopes(ICalculation calc)
        {
            ScopeGetter scope = new ScopeGetter(calc, loc, false);
            return CombinedHtml(scope);
        }

        public void FastCombinedScopes(ICalculation calc)
        {
            ScopeGetter scope = new ScopeGetter(calc, loc, false);
            FastCombinedHtml(scope); 
        }



        public Queue<string> CombinedExclusions(ICalculation calc)
        {
            ScopeGetter scope = new ScopeGetter(calc, loc, true);
            return CombinedHtml(scope);
        }

        /// <summary>
        /// Returns nothing; its effect is the Markdown and IsEmpty values written onto the
        /// auto-combining nodes it visits.
        /// </summary>
        public void FastCombinedExclusions(ICalculation calc)
        {
            ScopeGetter scope = new ScopeGetter(calc, loc, true);
            FastCombinedHtml(scope);
        }

        /// <summary>
        /// Loads every cached item of the eleven listed document types, keeps those that are
        /// calculations, and groups them by parentId, with each group sorted by sortNumber. Items
        /// with an empty parentId are dropped, so top-level items never appear as children. Each
        /// kept item must also implement IHaveParent and ISortNumber, or the casts throw.
        /// </summary>
        private Dictionary<string, IReadOnlyList<ICalculation>> BuildChildIndex()
        {
            List<ICalculation> items = new List<ICalculation>();
            void AddItems<T>() where T : class, IDocument
            {
                foreach (T item in loc.GetCache<T>().AllItems())
                {
                    if (item is ICalculation c) items.Add(c);
                }
            }

            AddItems<bidPrice>();
            AddItems<bidGroup>();
            AddItems<bidPart>();
            AddItems<bidNest>();
            AddItems<bidItemLink>();
            AddItems<sovPrice>();
            AddItems<sovGroup>();
            AddItems<sovPart>();
            AddItems<sovNest>();
            AddItems<sovLink>();
            AddItems<jobSOV>();

            return items
                .Where(c => ((IHaveParent)c).parentId.NotEmpty())
                .GroupBy(c => ((IHaveParent)c).parentId)
                .ToDictionary(
                    g => g.Key,
                    g => (IReadOnlyList<ICalculation>)g.OrderBy(c => ((ISortNumber)c).sortNumber).ToList());
        }

        /// <summary>
        /// Recurses depth first and returns fragments in document order. An inactive node returns
        /// an empty queue, so its whole subtree is skipped.
        /// </summary>
        public Queue<string> CombinedHtml(ScopeGetter calc)
        {
            // The index is built only once per top-level call; each child copy made with `with`
            // carries the same dictionary down the recursion.
            if (calc.ChildrenByParent == null)
                calc = calc with { ChildrenByParent = BuildChildIndex() };
            Queue<string> q = new Queue<string>();//ordered queue of html scopes
            void AddScope(string markdown)
            {
                if (markdown.NotEmpty()) q.Enqueue(markdown);
            }
            void AddScopes(IEnumerable<string> pieces)
            {
                foreach (var p in pieces)
                {
                    AddScope(p);
                }
            }


            if (!calc.IsActive)
                return q;
            // Stored scope text is normalised before any of its markdown is read.
            calc.ConvertToHtmlScope();
            Queue<string> children = new Queue<string>();

            // Pre and post text are added only for auto-combining nodes. A manual node's children
            // are still collected here, but its own markup is queued ahead of them.
            void DescendChildren()
            {
                if (calc.AutoCombineScope && calc.PreMarkdown is string pre && pre.NotEmpty())
                    children.Enqueue(pre);

                foreach (ICalculation child in calc.OrderedChildren())
                {
                    ScopeGetter childscope = calc with { Calculation = child };
                   
                    var pieces = CombinedHtml(childscope);
                    children.AddRange(pieces);
                }

                if (calc.AutoCombineScope && calc.PostMarkdown is string post && post.NotEmpty())
                    children.Enqueue(post);
            }
            // Auto mode returns at most one entry. Example: pre "P", a manual child giving "a" and
            // grandchild "b", and post "Q" give children P, a, b, Q, which are joined into one
            // markdown string and cached on the node.
            void AutoCombineSelf()
            {
                DescendChildren();
                var md = ScopeMarkup.JoinMarkdown(children);
                
                calc.Markdown = md;
                calc.IsEmpty = string.IsNullOrWhiteSpace(md);
                AddScope(md);
            }
            // Manual mode queues the node's own markdown first and then each child fragment
            // separately. Blank pieces are dropped by AddScope, and IsEmpty is judged from the
            // node's Html rather than its markdown.
            void ManualCombineSelf()
            {
                DescendChildren();
                AddScope(calc.Markdown);
                calc.IsEmpty = IsHTMLEmpty(calc.Html);
                AddScopes(children);
            }

            if (calc.AutoCombineScope)
            {
                AutoCombineSelf();
            }
            else ManualCombineSelf();
            return q;

        }

        #region Optimizations

        /// <summary>
        /// Rebuilds only this node's combined text if it auto-combines, then repeats the step for
        /// AutoScopeParent. Each enclosing auto-combined scope is refreshed in turn until no such
        /// parent remains. The queue FastAutoCombineHtml returns is discarded.
        /// </summary>
        public void FastCombinedHtml(ScopeGetter calc)
        {
            if (calc.ChildrenByParent == null)
                calc = calc with { ChildrenByParent = BuildChildIndex() };
            if (calc.AutoCombineScope) FastAutoCombineHtml(calc);
            if (calc.AutoScopeParent is ICalculation caclp)
            {
                ScopeGetter parentscope = calc with { Calculation = caclp };
                FastCombinedHtml(parentscope);
            }
        }

        /// <summary>
        /// Unlike CombinedHtml, this uses each node's stored Markdown as it is and does not
        /// normalise it or filter out blanks. It stops at auto-combining children, whose cached
        /// combined Markdown stands in for their whole subtree.
        /// </summary>
        public Queue<string> FastChildCombineHtml(ScopeGetter calc)
        {
            Queue<string> q = new Queue<string>();//ordered queue of html scopes
            if (!calc.IsActive)
                return q;
            q.Enqueue(calc.Markdown);

            if (!calc.AutoCombineScope)
            {
                foreach (ICalculation child in calc.OrderedChildren())
                {
                    ScopeGetter childscope = calc with { Calculation = child };

                    var pieces = FastChildCombineHtml(childscope);
                    q.AddRange(pieces);
                }
            } 

            return q;

        }

        /// <summary>
        /// Has the same shape as CombinedHtml but skips ConvertToHtmlScope and the index build.
        /// Children are gathered through FastChildCombineHtml, so auto-combining descendants are
        /// not recomputed and the caller must supply ChildrenByParent.
        /// </summary>
        public Queue<string> FastAutoCombineHtml(ScopeGetter calc)
        {
            Queue<string> q = new Queue<string>();//ordered queue of html scopes
            void AddScope(string markdown)
            {
                if (markdown.NotEmpty()) q.Enqueue(markdown);
            }
            void AddScopes(IEnumerable<string> pieces)
            {
                foreach (var p in pieces)
                {
                    AddScope(p);
                }
            }


            if (!calc.IsActive)
                return q;
          
            Queue<string> children = new Queue<string>();

            void DescendChildren()
            {
                if (calc.AutoCombineScope && calc.PreMarkdown is string pre && pre.NotEmpty())
                    children.Enqueue(pre);

                foreach (ICalculation child in calc.OrderedChildren())
                {
                    ScopeGetter childscope = calc with { Calculation = child };

                    var pieces = FastChildCombineHtml(childscope);
                    children.AddRange(pieces);
                }

                if (calc.AutoCombineScope && calc.PostMarkdown is string post && post.NotEmpty())
                    children.Enqueue(post);
            }
            void AutoCombineSelf()
            {
                DescendChildren();

                var md = ScopeMarkup.JoinMarkdown(children);

                calc.Markdown = md;
                calc.IsEmpty = string.IsNullOrWhiteSpace(md);
                AddScope(md);
            }
            void ManualCombineSelf()
            {
                DescendChildren();
                AddScope(calc.Markdown);
                calc.IsEmpty = IsHTMLEmpty(calc.Html);
                AddScopes(children);
            }

            if (calc.AutoCombineScope)
            {
                AutoCombineSelf();
            }
            else ManualCombineSelf();
            return q;

        }

        #endregion

        /// <summary>
        /// Walks the tree like CombinedHtml but uses the Html properties and pairs each fragment
        /// with the calculation it came from. Pre and post HTML are tagged with the auto-combining
        /// node itself. An auto node's own Html is never emitted, while a manual node's Html comes
        /// before its children.
        /// </summary>
        public Queue<(ICalculation q, string text)> OrderedItems(ScopeGetter calc)
        {
            if (calc.ChildrenByParent == null)
                calc = calc with { ChildrenByParent = BuildChildIndex() };
            Queue<(ICalculation q, string text)> q = new Queue<(ICalculation q, string text)>();//ordered queue of html scopes
            if (!calc.IsActive)
                return q;
            calc.ConvertToHtmlScope();
            Queue<(ICalculation q, string text)> children = new Queue<(ICalculation q, string text)>();

            void DescendChildren()
            {
                if (calc.AutoCombineScope && calc.PreHtml is string pre && pre.NotEmpty())
                {
                    children.Enqueue((calc.Calculation, pre));
                }

                foreach (ICalculation child in calc.OrderedChildren())
                {
                    ScopeGetter childscope = calc with { Calculation = child };
                   
                    var pieces = OrderedItems(childscope);
                    children.AddRange(pieces);
                }

                if (calc.AutoCombineScope && calc.PostHtml is string post && post.NotEmpty())
                {
                    children.Enqueue((calc.Calculation, post));
                }
            }

            void AutoCombineSelf()
            {
                DescendChildren();

                if (children.Any()) q.AddRange(children);
            }
            void ManualCombineSelf()
            {
                DescendChildren();
                if (calc.Html.NotEmpty())
                {
                    q.Enqueue((calc.Calculation, calc.Html));

                }

                if (children.Any()) q.AddRange(children);
            }

            if (calc.AutoCombineScope)
            {
                AutoCombineSelf();
            }

            else ManualCombineSelf();
            return q;

        }

        /// <summary>
        /// Each call uses a new instance, so the reusable document servers are not shared between
        /// callers.
        /// </summary>
        public static string CombineRTFs(ILocator loc, params string[] rtfs)
        {
            RTFService combiner = new RTFService(loc);
            return combiner.CombineRTF(rtfs);

        }

        /// <summary>
        /// Goes through CombineHTML2, which reuses that new instance's servers.
        /// </summary>
        public static string CombineHTMLs(ILocator loc, params string[] htmls)
        {
            RTFService combiner = new RTFService(loc);
            return combiner.CombineHTML2(htmls);

        }

        /// <summary>
        /// Appends each fragment at the moving end position, so output keeps input order. Null,
        /// empty, or whitespace-only fragments are skipped.
        /// </summary>
        public string CombineRTF(IEnumerable<string> rtfs)
        {
            RichEditDocumentServer reds = new RichEditDocumentServer();
            var end = reds.Document.Range.Start;
            reds.Document.Delete(reds.Document.Range);
            foreach (var rtf in rtfs)
            {
                if (rtf == "" || rtf == null) continue;

                Document doc = (new RichEditDocumentServer()).Document;
                var start1 = doc.Range.Start;
                var inserted = doc.InsertRtfText(start1, rtf);
                var text = doc.GetText(inserted).NullTrim();
                // A fragment that holds only formatting with no visible text is skipped here.
                if (text == "" || text == null) continue;

                var options = new RtfDocumentExporterOptions();
                // Back colours are written in both encodings, and the theme is included so colours
                // survive re-insertion. No final paragraph mark is exported, so joining fragments
                // does not add an empty paragraph between them.
                options.Compatibility.BackColorExportMode = RtfRunBackColorExportMode.Both;
                options.ExportFinalParagraphMark = DevExpress.XtraRichEdit.Export.Rtf.ExportFinalParagraphMark.Never;
                options.ExportTheme = true;

                string output = doc.GetRtfText(inserted, options);
                // Advancing end to the end of the inserted range makes the next fragment go after
                // this one.
                end = reds.Document.InsertRtfText(end, output).End;
            }

            return reds.Document.RtfText;

        }
        /// <summary>
        /// Returns true for null or whitespace. Otherwise it renders the HTML and tests the plain
        /// text, so markup whose rendered text is empty also counts as empty.
        /// </summary>
        public static bool IsHTMLEmpty(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return true;
            RichEditDocumentServer reds = new RichEditDocumentServer();
            var Position = reds.Document.Range.Start;

            reds.Document.InsertHtmlText(Position, html);
            return reds.Document.Text.IsEmpty();
        }

        /// <summary>
        /// Mirrors CombineRTF for HTML, loading each fragment into a throwaway server and exporting
        /// it through BareUriProvider before appending it.
        /// </summary>
        public string CombineHTML(IEnumerable<string> htmls)
        {
            RichEditDocumentServer reds = new RichEditDocumentServer();
            var end = reds.Document.Range.Start;
            reds.Document.Delete(reds.Document.Range);
            foreach (var html in htmls)
            {
                if (html == "" || html == null) continue;

                Document doc = (new RichEditDocumentServer()).Document;
                var start1 = doc.Range.Start;
                var inserted = doc.InsertHtmlText(start1, html);
                var text = doc.GetText(inserted).NullTrim();
                if (text == "" || text == null) continue;

                HtmlDocumentExporterOptions options = new HtmlDocumentExporterOptions();
                
                string output = doc.GetHtmlText(inserted, uri);
                end = reds.Document.InsertHtmlText(end, output).End;
            }

            return reds.Document.HtmlText;

        }

        /// <summary>
        /// Does the same work as CombineHTML but with the instance's two servers. The scratch
        /// document is cleared before each fragment, so only the current fragment is exported.
        /// </summary>
        public string CombineHTML2(IEnumerable<string> htmls)
        {
            var end = docserv.Document.Range.Start;
            docserv.Document.Delete(docserv.Document.Range);
            RichEditDocumentServer reds = tempdocserv;
            foreach (var html in htmls)
            {
                if (html == "" || html == null) continue;

                Document doc = reds.Document;
                doc.Delete(doc.Range);
                var start1 = doc.Range.Start;
                var inserted = doc.InsertHtmlText(start1, html);
                var text = doc.GetText(inserted).NullTrim();
                if (text == "" || text == null) continue;

                HtmlDocumentExporterOptions options = new HtmlDocumentExporterOptions();

                string output = doc.GetHtmlText(inserted, uri);
                end = docserv.Document.InsertHtmlText(end, output).End;
            }

            return docserv.Document.HtmlText;

        }


        /// <summary>
        /// Returns "" for null or empty input and returns non-RTF text unchanged. RTF is loaded,
        /// checked for visible text (returning "" if there is none), re-exported with the same
        /// options as CombineRTF, and read back as HTML.
        /// </summary>
        public static string RTFtoHTML(string text)
        {
            if (text == null || text == "") return "";
            if (!RTF_Extensions.IsRTF(text)) return text;
            RichEditDocumentServer reds = new RichEditDocumentServer();
            var Position = reds.Document.Range.Start;

            reds.Document.Delete(reds.Document.Range);
            var newdoc = new RichEditDocumentServer().Document;
            var start = newdoc.Range.Start;
            var inserted = newdoc.InsertRtfText(start, text);
            var str = newdoc.GetText(inserted).NullTrim();
            if (str == "" || str == null) return "";
            var options = new RtfDocumentExporterOptions();
            options.Compatibility.BackColorExportMode = RtfRunBackColorExportMode.Both;
            options.ExportFinalParagraphMark = DevExpress.XtraRichEdit.Export.Rtf.ExportFinalParagraphMark.Never;
            options.ExportTheme = true;
            var rtf = newdoc.GetRtfText(inserted, options);
            Position = reds.Document.InsertRtfText(Position, rtf).End;
            return reds.Document.HtmlText;
        }


        
    }
    /// <summary>
    /// Used when exporting HTML fragments. Every CSS request yields an empty string, and images
    /// keep whatever Uri they already carry.
    /// </summary>
    public class BareUriProvider : DevExpress.Office.Services.IUriProvider
    {
        public string CreateCssUri(string rootUri, string styleText, string relativeUri)
        {
            return string.Empty;
        }

        public string CreateImageUri(string rootUri, DevExpress.Office.Utils.OfficeImage image, string relativeUri)
        {
            return image.Uri;
        }
    }

    public static class RTF_Extensions
    {
        /// <summary>
        /// Throws InvalidCastException if calc is not an IJobScope.
        /// </summary>
        public static string Header(this ICalculation calc)
        {
            return ((IJobScope)calc).PreScope;
        }

        /// <summary>
        /// Climbs the Parent chain and returns the first ancestor that auto-combines, never calc
        /// itself. Example: part, then manual group, then auto price returns the price. It returns
        /// null once a parent is missing or is not a calculation.
        /// </summary>
        public static ICalculation AutoScopeParent(this ICalculation calc, ILocator loc)
        {
            if (calc.Parent(loc) is ICalculation calcp)
            {
                if (calcp.AutoCombineScope) return calcp;
                else return calcp.AutoScopeParent(loc);
            }
            else return null;
            
        }
        public static bool IsScopeEmpty(this IJobScope calc)
        {

            return RTFService.IsHTMLEmpty(calc.Scope);

        }

        public static bool IsExclusionsEmpty(this IJobScope calc)
        {

            return RTFService.IsHTMLEmpty(calc.Exclusions);

        }

        public static bool IsScopeRTF(this IJobScope calc)
        {
            return IsRTF(calc.Scope);


        }



        public static bool IsRTF(this IJobScope calc, string text)
        {
            return IsRTF(text);
        }

        /// <summary>
        /// Also accepts the doubled-backslash prefix as it appears in escaped text. Null or empty
        /// input is never RTF.
        /// </summary>
        public static bool IsRTF(string text)
        {
            if (text == null || text == "") return false;
            return text.StartsWith(@"{\rtf") || text.StartsWith(@"{\\rtf");
        }

        public static bool IsExclusionsRTF(this IJobScope calc)
        {
            return IsRTF(calc.Exclusions);


        }

        public static void ConvertToHtmlScope(this ICalculation calc)
        {
            ScopeMarkup.NormalizeStoredScope(calc);
        }
        /// <summary>
        /// Example: a non-credit price with grandtotal -250 gives "Deduct"; a grandtotal of 0 that
        /// is not a credit gives "Add".
        /// </summary>
        public static string AddDeduct(this basePrice p)
        {
            if (p.IsCredit || p.grandtotal < 0)
            {
                return "Deduct";
            }
            else return "Add";
        }

        /// <summary>
        /// Renders a single-row table: bold description, a dashed filler cell, the Add or Deduct
        /// label, another filler, and the grand total in the current culture's currency format.
        /// </summary>
        public static string GetHTMLHeader(this basePrice calc)
        {
            return $@"<table style = ""width:100%;"">
        <tr>
        <td style=""width:fit-content; white-space: nowrap;""><b>{calc.Description}</b></td>
        <td style = ""width: 50%; border-bottom:2px dashed black"" ></ td >
 
         <td style= ""width:fit-content; white-space: nowrap;""><b>{calc.AddDeduct()}</b></td>
        <td style = ""width: 50%; border-bottom:2px dashed black"" ></td>
 
         <td style= ""width:fit-content; white-space: nowrap;"" ><b>{calc.grandtotal:C} (inclds tax)</b></td>
      </tr>
    </table>";
        }

        /// <summary>
        /// The first matching case wins. A link multiplies its linked item's quantity, found
        /// recursively, by its multiplier: a part with quan 5 linked with multiplier 2 gives 10.
        /// Null gives 0, and any other calculation counts as 1.
        /// </summary>
        public static decimal GetQuan(this ICalculation calc, ILocator loc)
        {
            return calc switch
            {
                basePart part => (decimal)part.quan,
                baseGroup group => (decimal)group.totalquan,
                baseLink link => link.GetLinkedItem(loc).GetQuan(loc) * link.multiplier,
                null => 0,
                _ => 1,
            };
        }




    }



}
