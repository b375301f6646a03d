/*
 * Extension methods that link documents to each other through Glue records and turn those links
 * into display text. A glueable document holds a list of Glue entries, each carrying the target's
 * id, a number-style Description, a party Name and a Label. GlueTo builds such an entry from the
 * target's GlueDescription and GluePartyName, and AddGlue stores it unless an entry with the same
 * LinkToId is already there. The text helpers read a glue's stored fields first and fall back to
 * the live target, which they look up by id through the locator's cache. View-model helpers remove
 * glue and raise a change on the document so GlueText is read again.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class DocumentGlueEX
    {
        /// <summary>
        /// Connects to the locator's live cache of T, filters it with the predicate and wraps the
        /// filtered stream as a DocumentSet.
        /// </summary>
        public static DocumentSet<T> QueryCache<T>(this IGlueable doc, Func<T, bool> query, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().Filter(query).DocumentSet();
        }
        /// <summary>
        /// Gives null rather than throwing when doc is null, so callers chaining Any on the result
        /// need a non-null doc.
        /// </summary>
        public static DocumentSet<Glue> GetGlue(this IGlueable doc)
        {
            return doc?.Glue.ToDocumentSet();
        }

        public static IEnumerable<string> GetIds<T>(this IEnumerable<Glue> glue)
        {
            var id = typeof(T).Name;
            // Ids are matched by prefix on the simple type name: with T = job, only ids beginning
            // "job" and not continuing with a letter or digit are kept.
            return glue.Select(g => g.LinkToId)
                .Where(g => g.StartsWith(id) && (g.Length == id.Length || !char.IsLetterOrDigit(g[id.Length])))
                .ToList();
        }
        /// <summary>
        /// Glue identity here is LinkToId alone, so two glues to the same target with different
        /// labels or ids count as the same link.
        /// </summary>
        public static bool HasGlued(this IGlueable doc, Glue g)
        {
            return doc.GetGlue().Any(dg => dg.LinkToId == g.LinkToId);
        }
        public static bool NotGlued(this IGlueable doc, Glue g)
        {
            return !doc.HasGlued(g);
        }

        /// <summary>
        /// True when any glue points at doc2, or at doc itself.
        /// </summary>
        public static bool GlueExists(this IGlueable doc, IGlueTarget doc2)
        {
            return doc.GetGlue().Any(g => g.LinkToId == doc2.Id || g.LinkToId == doc.Id);
        }
        public static bool NotGlued(this IGlueable doc, IGlueTarget doc2)
        {
            return !doc.GlueExists(doc2);
        }
        /// <summary>
        /// Returns null when j is not an IGlueTarget, so callers must handle a null result.
        /// </summary>
        public static Glue GlueToDoc(this IGlueable ti, IDocument j, ILocator loc, string? label = null)
        {
            return j is IGlueTarget typed ? ti.GlueTo(typed, loc, label) : null;
        }
        public static Glue GlueTo(this IGlueable ti, IGlueTarget j, ILocator loc, string? label = null)
        {
            var dg = new Glue();
            dg.SetAsNew();
            dg.LinkToId = j.Id;
            // Only the first line is stored, cut before any " · " separator, e.g. "PO# 12 · Acme"
            // is stored as "PO# 12".
            dg.Description = NumberOnly(j.GlueDescription(loc));
            var partyName = j.GluePartyName(loc);
            // Name stays unset when the target gives no party name, and GlueLinkName then falls
            // through to its other sources.
            if (partyName.Length > 0)
                dg.Name = partyName;
            dg.Label = label ?? "GeneralGlue";
            // AddGlue skips the add when a glue with the same LinkToId exists, but the new Glue is
            // returned either way.
            ti.AddGlue(dg);
            return dg;
        }
        public static Glue GlueTo(this IGlueableVM ti, IGlueTarget j, string? label = null)
        {
            return ((IGlueable)ti).GlueTo(j, ti.Locator, label);
        }

        /// <summary>
        /// The entry to remove is matched by the same instance, then by the same non-empty Id, then
        /// by the same LinkToId and Label. Only the first match is removed and GlueText refreshed,
        /// and nothing happens when none matches.
        /// </summary>
        public static void DeleteGlue(this IGlueableVM gvm, Glue g)
        {
            if (g == null || gvm?.Glue is not { } glue) return;

            var dg = glue.FirstOrDefault(item => ReferenceEquals(item, g));
            if (dg == null)
                dg = g.Id.NotEmpty() ? glue.FirstOrDefault(item => item.Id == g.Id) : null;
            if (dg == null)
                dg = glue.FirstOrDefault(item => item.LinkToId == g.LinkToId && item.Label == g.Label);
            if (dg == null) return;

            glue.Remove(dg);
            gvm.UpdateGlueText();
        }

        public static string GetGlueText(this IGlueableVM g)
        {
            // Each glue contributes its GlueNumber and empty numbers are dropped; a null view
            // model or glue list gives an empty string.
            var list = g?.Glue?.Select(item => GlueNumber(item, g.Locator))
                .Where(number => number.Length > 0)
                .ToList();

            return string.Join("\n", list ?? new List<string>());
        }

        public static string GlueNumber(this Glue glue, ILocator loc)
        {
            if (glue == null) return string.Empty;

            var own = NumberOnly(glue.Description);
            if (own.Length > 0) return own;

            // The live target is resolved only when the stored Description yields no number.
            var live = loc == null ? null : FindGlueTarget(loc, glue.LinkToId);
            return live == null ? string.Empty : NumberOnly(live.GlueDescription(loc));
        }

        /// <summary>
        /// The first non-blank source wins, trimmed: the live target's party name, the stored Name,
        /// ResolvedName, then the name part of Description.
        /// </summary>
        public static string GlueLinkName(this Glue glue, ILocator loc)
        {
            if (glue == null) return string.Empty;

            var live = loc == null ? null : FindGlueTarget(loc, glue.LinkToId);
            if (live != null)
            {
                var liveName = live.GluePartyName(loc);
                if (!string.IsNullOrWhiteSpace(liveName))
                    return liveName.Trim();
            }

            if (!string.IsNullOrWhiteSpace(glue.Name))
                return glue.Name.Trim();

            if (!string.IsNullOrWhiteSpace(glue.ResolvedName))
                return glue.ResolvedName.Trim();

            var fromCombined = NameFromCombined(glue.Description);
            if (fromCombined.Length > 0)
                return fromCombined;

            return string.Empty;
        }

        /// <summary>
        /// Keeps the first line up to any " · " separator, e.g. "WO# 7 · Acme\nmore" gives "WO# 7".
        /// </summary>
        public static string NumberOnly(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            var first = text.Split('\n', 2)[0].Trim();
            var dot = first.IndexOf(" · ", StringComparison.Ordinal);
            if (dot >= 0)
                first = first[..dot].Trim();
            return first;
        }

        /// <summary>
        /// Reverse of NumberOnly: returns the text after the first " · ", or else everything after
        /// the first newline with later newlines turned into spaces. For example, "job 5\nMain
        /// St\nRear" gives "Main St Rear". Text with neither separator gives an empty string.
        /// </summary>
        public static string NameFromCombined(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            var dot = text.IndexOf(" · ", StringComparison.Ordinal);
            if (dot >= 0)
                return text[(dot + " · ".Length)..].Trim();

            var newline = text.IndexOf('\n');
            if (newline >= 0)
                return text[(newline + 1)..].Replace('\n', ' ').Trim();

            return string.Empty;
        }

        /// <summary>
        /// Orders and shippers prefer the vendor or customer and fall back to the prospect, a
        /// SearchWrapper asks its wrapped item, and any other type gives an empty string.
        /// </summary>
        public static string GluePartyName(this IGlueTarget target, ILocator loc)
        {
            if (target == null) return string.Empty;
            return target switch
            {
                job j => j.name ?? string.Empty,
                bid b => b.name ?? string.Empty,
                WorkScope w => w.Description ?? string.Empty,
                purchaseorder po => po.vender?.Name ?? po.prospect?.Name ?? string.Empty,
                workorder wo => wo.vender?.Name ?? wo.prospect?.Name ?? string.Empty,
                shipper s => s.customer?.Name ?? s.prospect?.Name ?? string.Empty,
                jobExtra ex => ex.Scope ?? string.Empty,
                jobSubmittal sub => sub.description ?? string.Empty,
                basePrice pr => pr.Name ?? string.Empty,
                SearchWrapper sw => sw.Item is IGlueTarget typed ? typed.GluePartyName(loc) : string.Empty,
                _ => string.Empty
            };
        }

        public static string GlueShownText(this Glue glue, ILocator loc)
        {
            if (glue == null) return string.Empty;

            var number = glue.GlueNumber(loc);
            var link = glue.GlueLinkName(loc);

            // The name is dropped when it is empty or the same as the number, so a target whose
            // number and name match shows one line.
            if (link.Length == 0 || string.Equals(link, number, StringComparison.Ordinal))
                return number;

            return number.Length > 0 ? number + "\n" + link : link;
        }

        /// <summary>
        /// When Name is already stored, only the display text is published. Otherwise a name is
        /// taken from Description or, failing that, from the live target, and both are published.
        /// </summary>
        public static void PublishLoadedName(this Glue glue, ILocator loc)
        {
            if (glue == null) return;

            if (!string.IsNullOrWhiteSpace(glue.Name))
            {
                glue.PublishDisplayText(glue.GlueNumber(loc));
                return;
            }

            var name = NameFromCombined(glue.Description);
            if (name.Length == 0)
            {
                var live = loc == null ? null : FindGlueTarget(loc, glue.LinkToId);
                name = live?.GluePartyName(loc) ?? string.Empty;
            }

            glue.PublishResolvedName(name);
            glue.PublishDisplayText(glue.GlueNumber(loc));
        }

        //Picks the fuller of two glue texts: a two-line text wins over a single line,
        //otherwise the longer one; an empty text never replaces a filled one.
        public static string RicherGlueText(string? published, string? live)
        {
            published ??= string.Empty;
            live ??= string.Empty;

            var publishedFull = published.Contains('\n');
            var liveFull = live.Contains('\n');
            if (liveFull && !publishedFull) return live;
            if (publishedFull && !liveFull) return published;

            if (live.Length == 0) return published;
            if (published.Length == 0) return live;
            // Lengths are compared only when both texts have the same line form; on equal length
            // the live text is returned.
            return live.Length < published.Length ? published : live;
        }

        //Resolves the glue's linked target from `loc` and returns the number with the
        //target's detail on the next line.
        public static string GlueDisplayText(this Glue glue, ILocator loc)
        {
            if (glue == null) return string.Empty;

            var number = glue.Description ?? string.Empty;
            var live = loc == null ? null : FindGlueTarget(loc, glue.LinkToId);

            // The stored Description is used as it stands, not reduced by NumberOnly; the live
            // description is used only when it is empty.
            if (number.IsEmpty() && live != null)
                number = live.GlueDescription(loc) ?? string.Empty;

            return CombineGlueText(number, live?.GlueDetail() ?? string.Empty);
        }

        /// <summary>
        /// Skips the detail when it is empty, equal to the number, already the number's first line
        /// or already after a line break in it; ("PO# 3", "Acme") gives "PO# 3\nAcme".
        /// </summary>
        public static string CombineGlueText(string number, string detail)
        {
            number ??= string.Empty;
            detail = (detail ?? string.Empty).Trim();
            if (detail.Length == 0 || string.Equals(detail, number, StringComparison.Ordinal))
                return number;
            if (number.Length == 0) return detail;
            if (number.StartsWith(detail + "\n", StringComparison.Ordinal) ||
                number.Contains("\n" + detail, StringComparison.Ordinal))
                return number;
            return number + "\n" + detail;
        }

        public static string GlueSearchText(this IGlueTarget target, ILocator loc)
        {
            if (target == null) return string.Empty;
            return target.GlueDescription(loc) ?? string.Empty;
        }

        public static IGlueTarget? FindGlueTarget(this ILocator loc, string id)
        {
            if (loc == null || id.IsEmpty()) return null;
            // Ids without '~' are rejected before any type lookup.
            if (id.IndexOf('~') < 0) return null;

            var type = GenericsService.DocumentTypeFromId(id);
            if (type == null || !typeof(IGlueTarget).IsAssignableFrom(type))
                return null;

            // Cache lookup failures other than OutOfMemoryException give null, so display code
            // treats them as no target.
            try
            {
                return loc.CacheItem(id, type) as IGlueTarget;
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                return null;
            }
        }

        private static string GlueDetail(this IGlueTarget target)
        {
            // Only TDocument targets have a detail, taken from a SearchWrapper's Description.
            return target is TDocument td ? new SearchWrapper(td).Description ?? string.Empty : string.Empty;
        }

        public static void UpdateGlueText(this IGlueableVM g)
        {
            // The change is raised on the document, not the view model, and only when the document
            // is a BaseDocument.
            if (g.Document is BaseDocument bd)
                bd.RaisePropertyChanged(nameof(g.GlueText));
        }

            public static bool GlueExists(this IGlueableVM vm, Glue g)
        {
            // False when the view model's document is not glueable.
            return vm.Document is IGlueable doc && doc.HasGlued(g);
        }
        public static void AddGlue(this IGlueable ti, Glue dg)
        {
            if (ti.NotGlued(dg))
                ti.Glue.Add(dg);
        }
        public static string GlueDescription(this IDocument doc, ILocator loc)
        {
            // A document that is not glueable is described by its runtime type name.
            return doc is IGlueable glueTarget ? ((IGlueTarget)glueTarget).GlueDescription(loc) : doc.GetType().Name;
        }
        //The quick reference a glued item carries: for a job/bid it's the number;
        //the other document kinds carry their own reference text.
        public static string GlueDescription(this IGlueTarget doc, ILocator loc)
        {
            return doc switch
            {
                job j => j.number,
                bid b => b.number,
                TaskItem _ => "Task",
                SearchWrapper sw => sw.Number,
                jobExtra e => ExtraGlueNumber(e, loc),
                basePrice p => p.number ?? string.Empty,
                WorkScope w => w.JobScopeNumber ?? w.Number,
                jobSubmittal s => SubmittalGlueNumber(s),
                UserLink u => u.DisplayName,
                user u => u.DisplayName,
                shipper sh => $"Shipper# {sh.number}",
                workorder wo => $"WO# {wo.number}",
                purchaseorder po => $"PO# {po.number}",
                _ => string.Empty
            };
        }
        /// <summary>
        /// Blank parts are skipped: jobNumber "1040" and number "3" give "Submittal# 1040 3", and
        /// both blank give "Submittal".
        /// </summary>
        public static string SubmittalGlueNumber(this jobSubmittal s)
        {
            var parts = new[] { s.jobNumber, s.number }.Where(p => !string.IsNullOrWhiteSpace(p));
            var number = string.Join(" ", parts);
            return number.Length > 0 ? $"Submittal# {number}" : "Submittal";
        }

        public static string ExtraGlueNumber(jobExtra ex, ILocator loc)
        {
            if (ex == null) return string.Empty;
            string? job = null;
            // The job number of the linked job, found through the locator, is preferred; the
            // stored jobno is used only when that yields nothing.
            if (loc != null && ex.jobId.NotEmpty())
            {
                job = ex.Job(loc)?.number;
            }
            if (job.IsEmpty())
            {
                job = ex.jobno;
            }
            // Joined with no separator, e.g. job "1040" and Number "A" give "1040A".
            return job + ex.Number;
        }
    }
}
