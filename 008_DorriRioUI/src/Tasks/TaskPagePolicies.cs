namespace Dorririo.UI.Tasks
{
    using Cards.Documents;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Calteto.Repository;

    /// <summary>
    /// A task's due clock zone, decided once from time the user actually entered rather than
    /// re-read from whatever zone the viewer happens to be in.
    /// </summary>
    /// <remarks>
    /// <see cref="ForWall"/> names a zone for a clock reconstructed from the wall time and its UTC
    /// instant, which it supplies itself.
    /// </remarks>
    public static class TaskDueZone
    {
        /// <summary>
        /// Canonical US zone IDs in the order the label lists them. Windows and IANA spellings are
        /// equivalent and <see cref="SameZone"/> reconciles them.
        /// </summary>
        ///
        /// <remarks>
        /// Distinct constituents, west to east. Alias spellings (US/Pacific, EST5EDT) would resolve
        /// to the same zone and show the same abbreviation twice without earning their place.
        /// </remarks>
        private static readonly (string Name, string Id)[] UsZoneIds =
        {
            ("Hawaii", "Pacific/Honolulu"),
            ("Alaska", "America/Anchorage"),
            ("Pacific", "America/Los_Angeles"),
            ("Arizona", "America/Phoenix"),
            ("Mountain", "America/Denver"),
            ("Central", "America/Chicago"),
            ("Eastern", "America/New_York")
        };

        private static readonly Lazy<IReadOnlyList<(string Name, TimeZoneInfo Zone)>> UsZoneList = new Lazy<IReadOnlyList<(string Name, TimeZoneInfo Zone)>>(
            () =>
            {
                List<(string Name, TimeZoneInfo Zone)> resolved = new List<(string Name, TimeZoneInfo Zone)>();
                foreach ((string name, string id) in UsZoneIds)
                {
                    // Zones this machine cannot resolve are left out, so the list may hold fewer
                    // than seven entries and callers must not rely on its length.
                    if (TaskDueClock.TryResolveZone(id, out TimeZoneInfo zone, out string _))
                    {
                        resolved.Add((name, zone));
                    }
                }

                return resolved;
            });

        /// <summary>
        /// The abbreviation of <paramref name="zone"/> at the instant the viewer's wall time denotes,
        /// or null when no due time is set.
        /// </summary>
        public static string ForWall(DateTime? viewerWall, bool dueTimeSet, TimeZoneInfo zone)
        {
            // With no due time set there is no clock to label, so the zone is not consulted at
            // all.
            if (!TaskDueTime.HasTime(viewerWall, dueTimeSet))
            {
                return null;
            }

            // The wall time is read in the given zone to find the instant, so the label follows
            // daylight saving on the due date rather than on today.
            return Abbreviation(zone, TaskDueClock.WallToUtc(viewerWall.Value, zone));
        }

        /// <summary>
        /// Canonical US zones paired with whatever <see cref="TaskDueClock.TryResolveZone"/> could
        /// give this machine, named the way a person reaches for them and listed west to east.
        /// </summary>
        public static IReadOnlyList<(string Name, TimeZoneInfo Zone)> UsZones => UsZoneList.Value;

        /// <summary>
        /// Every zone the picker offers: the viewer's own zone first when it is not one of the US
        /// zones, then those west to east, each paired with the abbreviation its entity carries.
        /// </summary>
        public static IReadOnlyList<Choice> ChoicesFor(DateTime wall, TimeZoneInfo viewer)
        {
            List<Choice> choices = new List<Choice>();
            // The viewer's zone is offered as "Local" only when it is none of the US zones under
            // any spelling, so the same zone is not listed twice.
            if (!UsZones.Any((usZone) => SameZone(usZone.Zone, viewer)))
            {
                // Each abbreviation is taken at the instant the wall time denotes in that zone, so
                // a date in July shows PDT and one in January shows PST.
                choices.Add(new Choice( "Local", viewer, Abbreviation(viewer, TaskDueClock.WallToUtc(wall, viewer))));
            }

            foreach ((string name, TimeZoneInfo zone) in UsZones)
            {
                choices.Add(new Choice( name, zone, Abbreviation(zone, TaskDueClock.WallToUtc(wall, zone))));
            }

            return choices;
        }

        /// <summary>A named zone the due clock can be displayed in, with its abbreviation.</summary>
        public sealed record Choice(string Name, TimeZoneInfo Zone, string Abbreviation);

        /// <summary>True when two references denote the same physical zone (identity, equal ID, or equal Windows spelling).</summary>
        public static bool SameZone(TimeZoneInfo a, TimeZoneInfo b) => a == b || string.Equals(a.Id, b.Id, StringComparison.OrdinalIgnoreCase) || Equivalent(a, b);

        /// <summary>
        /// Windows and IANA names often differ only in shape, so compare the Windows spelling of each
        /// reference too.
        /// </summary>
        private static bool Equivalent(TimeZoneInfo a, TimeZoneInfo b)
        {
            // A zone with no Windows spelling never matches this way, even against another such
            // zone, because both would give null.
            string aWindows = WindowsId(a);
            return aWindows != null && string.Equals(aWindows, WindowsId(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The Windows spelling of a zone given in either spelling, or null when there is none.</summary>
        private static string WindowsId(TimeZoneInfo zone) => TimeZoneInfo.TryConvertIanaIdToWindowsId(zone.Id, out string windows)
            ? windows
            : (TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out _) ? zone.Id : null);

        /// <summary>
        /// Standard and daylight abbreviations for known zones, keyed under both the IANA and the
        /// Windows spelling so a host that only knows one form still gets the label.
        /// </summary>
        ///
        /// <remarks>
        /// The first of each pair is standard time, the second daylight saving time. An unknown zone
        /// has no entry, and <see cref="Abbreviation"/> falls back to its UTC offset.
        /// </remarks>
        private static readonly Dictionary<string, (string Standard, string Daylight)> Known = new Dictionary<string, (string Standard, string Daylight)>(StringComparer.OrdinalIgnoreCase)
        {
            ["America/Los_Angeles"] = ("PST", "PDT"),
            ["America/Vancouver"] = ("PST", "PDT"),
            ["America/Tijuana"] = ("PST", "PDT"),
            ["US/Pacific"] = ("PST", "PDT"),
            ["PST8PDT"] = ("PST", "PDT"),
            ["Pacific Standard Time"] = ("PST", "PDT"),
            ["America/Denver"] = ("MST", "MDT"),
            ["America/Boise"] = ("MST", "MDT"),
            ["America/Edmonton"] = ("MST", "MDT"),
            ["US/Mountain"] = ("MST", "MDT"),
            ["MST7MDT"] = ("MST", "MDT"),
            ["Mountain Standard Time"] = ("MST", "MDT"),
            ["America/Phoenix"] = ("MST", "MST"),
            ["US/Arizona"] = ("MST", "MST"),
            ["US Mountain Standard Time"] = ("MST", "MST"),
            ["America/Chicago"] = ("CST", "CDT"),
            ["America/Winnipeg"] = ("CST", "CDT"),
            ["America/Indiana/Knox"] = ("CST", "CDT"),
            ["America/Menominee"] = ("CST", "CDT"),
            ["US/Central"] = ("CST", "CDT"),
            ["CST6CDT"] = ("CST", "CDT"),
            ["Central Standard Time"] = ("CST", "CDT"),
            ["America/New_York"] = ("EST", "EDT"),
            ["America/Detroit"] = ("EST", "EDT"),
            ["America/Toronto"] = ("EST", "EDT"),
            ["America/Indiana/Indianapolis"] = ("EST", "EDT"),
            ["America/Indianapolis"] = ("EST", "EDT"),
            ["America/Kentucky/Louisville"] = ("EST", "EDT"),
            ["US/Eastern"] = ("EST", "EDT"),
            ["EST5EDT"] = ("EST", "EDT"),
            ["Eastern Standard Time"] = ("EST", "EDT"),
            ["US Eastern Standard Time"] = ("EST", "EDT"),
            ["America/Anchorage"] = ("AKST", "AKDT"),
            ["US/Alaska"] = ("AKST", "AKDT"),
            ["Alaskan Standard Time"] = ("AKST", "AKDT"),
            ["Pacific/Honolulu"] = ("HST", "HST"),
            ["US/Hawaii"] = ("HST", "HST"),
            ["Hawaiian Standard Time"] = ("HST", "HST"),
            ["America/Halifax"] = ("AST", "ADT"),
            ["Atlantic Standard Time"] = ("AST", "ADT"),
            ["America/St_Johns"] = ("NST", "NDT"),
            ["Newfoundland Standard Time"] = ("NST", "NDT"),
            ["Europe/London"] = ("GMT", "BST"),
            ["GMT Standard Time"] = ("GMT", "BST")
        };

        /// <summary>
        /// The abbreviation for the zone in effect at <paramref name="utcInstant"/>.
        /// </summary>
        public static string Abbreviation(TimeZoneInfo zone, DateTime utcInstant)
        {
            // The instant is marked as UTC so that a value arriving with Unspecified or Local kind
            // is not reinterpreted by the DST and offset checks.
            DateTime instant = DateTime.SpecifyKind(utcInstant, DateTimeKind.Utc);
            if (Lookup(zone) is (string standard, string daylight))
            {
                return zone.IsDaylightSavingTime(instant) ? daylight : standard;
            }

            TimeSpan offset = zone.GetUtcOffset(instant);
            // An unknown zone with no offset reads "UTC" rather than "UTC+00:00".
            if (offset == TimeSpan.Zero)
            {
                return "UTC";
            }

            string sign = offset < TimeSpan.Zero ? "-" : "+";
            // Duration drops the sign because the "hh\:mm" format cannot show it; the sign is
            // added by hand, so an offset of minus three and a half hours gives "UTC-03:30".
            return "UTC" + sign + offset.Duration().ToString(@"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static (string Standard, string Daylight)? Lookup(TimeZoneInfo zone)
        {
            // The zone's own Id is tried first, then its IANA spelling, then its Windows spelling,
            // so a host that knows only one form of a name still finds the label.
            if (Known.TryGetValue(zone.Id, out (string Standard, string Daylight) value))
            {
                return value;
            }

            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out string iana) && Known.TryGetValue(iana, out value))
            {
                return value;
            }

            return TimeZoneInfo.TryConvertIanaIdToWindowsId(zone.Id, out string windows) && Known.TryGetValue(windows, out value)
                ? value
                : null;
        }
    }

    /// <summary>
    /// Pure drag/drop decisions for Kanban (testable without Blazor).
    /// </summary>
    public static class TaskKanbanDrop
    {
        public static bool CanDrag(ITaskRow row, bool editable)
        {
            // Completed rows, rows in a read-only workbench, and null rows cannot be dragged.
            return row != null && editable && !row.Completed;
        }

        public static async Task<bool> TryMoveAsync(ITaskWorkbench workbench, ITaskRow row, string zoneId)
        {
            if (!CanDrag(row, workbench.IsEditable) || row == null)
            {
                return false;
            }

            // The target column comes from the row's current bucket and the drop zone; a drop that
            // gives no bucket leaves the row untouched.
            if (!Components.TaskBuckets.TryAssign(row.Bucket, zoneId, out string bucket))
            {
                return false;
            }

            if (row.Completed || !workbench.IsEditable)
            {
                return false;
            }

            // The bucket is set before saving, so the save stores the new column.
            row.Bucket = bucket;
            await PersistAsync(workbench, row);
            return true;
        }

        public static Task PersistAsync(ITaskWorkbench workbench, ITaskRow row)
        {
            // When the workbench shows a Save command the whole workbench is saved; otherwise only
            // this row is stored.
            return workbench.ShowSave ? workbench.Save() : workbench.SaveRowAsync(row);
        }
    }

    /// <summary>
    /// Groups task rows for the flat list by document Id (testable without Blazor).
    /// </summary>
    public static class TaskListGrouping
    {
        /// <summary>
        /// Rows that should appear as top-level cards when subtasks are shown.
        /// Child rows whose parent is present and owned by the viewer stay nested under that card
        /// instead of appearing a second time. Cyclic or missing-parent rows remain top-level so a
        /// task is never hidden.
        /// </summary>
        public static IReadOnlyCollection<ITaskRow> TopLevel(IEnumerable<ITaskRow> rows, string userId)
        {
            List<ITaskRow> source = rows.ToList();
            // Without a user no parent can be "owned by the viewer", so every row stays top-level.
            if (string.IsNullOrEmpty(userId))
            {
                return source;
            }

            // Duplicate Ids keep only their first row, and rows without an Id are never looked up
            // as parents, so a blank Id can never act as a parent.
            Dictionary<string, ITaskRow> byId = source.Where((ITaskRow row) => !string.IsNullOrEmpty(row.Id)).GroupBy((ITaskRow row) => row.Id, StringComparer.Ordinal).ToDictionary((IGrouping<string, ITaskRow> group) => group.Key, (IGrouping<string, ITaskRow> group) => group.First(), StringComparer.Ordinal);
            return source.Where((ITaskRow row) => !HasVisibleParent(row, byId, userId)).ToList();
        }

        /// <summary>
        /// True when the row's direct parent is loaded and assigned to the user and the loaded chain
        /// of ancestors contains no cycle.
        /// </summary>
        private static bool HasVisibleParent(ITaskRow row, Dictionary<string, ITaskRow> byId, string userId)
        {
            string parentId = TaskSubtaskCompletion.DocumentOf(row)?.parentId;
            // Only the direct parent's assignee is checked; ancestors further up may belong to
            // anyone. An unloaded parent, or one assigned to someone else, leaves the row
            // top-level.
            if (string.IsNullOrEmpty(parentId) || !byId.TryGetValue(parentId, out ITaskRow parent) || !string.Equals(parent.AssignedTo?.Id, userId, StringComparison.Ordinal))
            {
                return false;
            }

            // The row itself is seeded into the set, so a chain that loops back to it is caught as
            // a cycle and the row stays top-level rather than hiding under a parent that may
            // itself be nested under it.
            HashSet<string> loadedIds = new HashSet<string>(StringComparer.Ordinal) { row.Id };
            while (parent != null)
            {
                // A repeated Id means the loaded ancestors form a loop; answering false keeps the
                // row visible, so a task is never hidden.
                if (!loadedIds.Add(parent.Id))
                {
                    return false;
                }

                parentId = TaskSubtaskCompletion.DocumentOf(parent)?.parentId;
                // The walk stops at the first ancestor with no parent or with a parent that is not
                // loaded; such a chain counts as acyclic and the row nests.
                if (string.IsNullOrEmpty(parentId) || !byId.TryGetValue(parentId, out parent))
                {
                    break;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Maps a relative route path to the task workbench view model (testable without Blazor).
    /// </summary>
    public static class TaskPageViewModel
    {
        public static Type ViewModelType(string relativePath)
        {
            string route = relativePath ?? string.Empty;
            // Query and fragment are cut off before matching, so "tasks/my?x=1" still selects the
            // My Tasks view model.
            int querySeparator = route.IndexOfAny(new[] { '?', '#' });
            if (querySeparator >= 0)
            {
                route = route.Substring(0, querySeparator);
            }

            string normalized = Shell.ShellRoutes.Normalize(route, null);
            // Matching the exact segment or a child path keeps "tasks/mything" from being taken
            // for "tasks/my".
            if (normalized.Equals("tasks/my", StringComparison.OrdinalIgnoreCase)
                || normalized.StartsWith("tasks/my/", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(ViewModels.MyTaskManagerViewModel);
            }

            if (normalized.Equals("tasks/followup", StringComparison.OrdinalIgnoreCase)
                || normalized.StartsWith("tasks/followup/", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(ViewModels.FollowupTasksViewModel);
            }

            // Any other route, including an empty or null path, gets the general task manager.
            return typeof(ViewModels.TaskManagerViewModel);
        }

        public static ITaskWorkbench Resolve(ITaskWorkbench host, IServiceProvider services, string relativePath)
        {
            // A host workbench always wins; otherwise the view model is taken from the container,
            // which throws if it is not registered.
            return host ?? (ITaskWorkbench)services.GetRequiredService(ViewModelType(relativePath));
        }

        public static ITaskWorkbench ForRoute(ITaskWorkbench host, ITaskWorkbench current, IServiceProvider services, string relativePath)
        {
            if (host != null)
            {
                return host;
            }

            ITaskWorkbench resolved = Resolve(null, services, relativePath);
            // When the container hands back the same instance already in use, that instance is
            // kept.
            return current != null && ReferenceEquals(current, resolved) ? current : resolved;
        }
    }

    /// <summary>
    /// Maps persisted <see cref="TaskItem.Importance"/> to rounded priority slots and back.
    /// </summary>
    public static class TaskPriority
    {
        public static TaskItem CreateNewTask()
        {
            // An importance of 2 makes a new task Medium under FromImportance.
            return new TaskItem
            {
                Importance = 2d
            };
        }

        /// <summary>Priority slot for a stored importance; missing, zero, or NaN is Low.</summary>
        public static TaskPriorityLevel FromImportance(double? value)
        {
            // Missing, zero and NaN are Low; negative values also fall through to Low below.
            if (!value.HasValue || value.Value == 0d || double.IsNaN(value.Value))
            {
                return TaskPriorityLevel.Low;
            }

            // Thresholds sit halfway between slots, so 2.4 is Medium, 2.5 is Important, and
            // anything from 4 up is Urgent.
            if (value.Value >= 4d)
            {
                return TaskPriorityLevel.Urgent;
            }

            if (value.Value >= 2.5d)
            {
                return TaskPriorityLevel.Important;
            }

            if (value.Value >= 1.5d)
            {
                return TaskPriorityLevel.Medium;
            }

            return TaskPriorityLevel.Low;
        }

        public static double ToImportance(TaskPriorityLevel priority)
        {
            // The slot's numeric value is stored as the importance, so a saved slot maps back to
            // itself only when that value lands inside the slot's own threshold band.
            return (int)priority;
        }

        /// <summary>
        /// Listed from highest to lowest priority, the order the picker shows.
        /// </summary>
        public static IReadOnlyList<TaskPriorityLevel> Options { get; } = Array.AsReadOnly(new[]
        {
            TaskPriorityLevel.Urgent,
            TaskPriorityLevel.Important,
            TaskPriorityLevel.Medium,
            TaskPriorityLevel.Low
        });
    }

    /// <summary>
    /// Presentation-only text search for shown task rows: a case-insensitive match against the
    /// description, assignee, creator, and glue of a row. An empty term matches every row.
    /// </summary>
    public static class TaskQuickSearch
    {
        public static bool Matches(ITaskItemVM row, string term)
        {
            // A blank or whitespace-only term matches every row, so clearing the search shows
            // everything.
            if (string.IsNullOrWhiteSpace(term))
            {
                return true;
            }

            if (Contains(row.Description, term)
                || Contains(row.AssignedTo?.DisplayName, term)
                || Contains(row.CreatedBy?.DisplayName, term))
            {
                return true;
            }

            var glue = row.Glue;
            // The inner lambda parameter shadows the list variable; each glue item is tested on
            // its description and display text.
            return glue is not null && glue.Any(glue => Contains(glue.Description, term) || Contains(glue.DisplayText, term));
        }

        private static bool Contains(string value, string term)
        {
            // Null fields never match instead of throwing.
            return value?.Contains(term, StringComparison.OrdinalIgnoreCase) == true;
        }
    }

    /// <summary>
    /// Persists one task row, folding its draft subtasks into the same save as the parent
    /// and retaining only the subtasks that still need to store.
    /// </summary>
    public static class TaskRowSave
    {
        public const string PartialSaveMessage = "Could not save every subtask. Your edits are still here.";

        public static async Task<bool> SaveAsync(ITaskRow row, IRepository repository)
        {
            // Only rows backed by a task document can be saved here; any other row reports failure
            // without touching the repository.
            if (row is not MainDocumentVM<TaskItem> owner)
            {
                return false;
            }

            TaskItem document = owner.doc;
            if (document is null)
            {
                return false;
            }

            // Waits for any pending subtask offer first, so subtasks drafted just before the save
            // join the same call.
            await TaskSubtaskCompletion.WaitForOffer(document);
            IReadOnlyList<TaskItem> notified = TaskSubtaskCompletion.Peek(document);
            List<TaskItem> members = new List<TaskItem> { document };
            foreach (TaskItem subtask in notified)
            {
                // Null entries and the parent itself are skipped, so the parent is never saved
                // twice in one batch.
                if (subtask is not null && !ReferenceEquals(subtask, document))
                {
                    members.Add(subtask);
                }
            }

            // A lone parent is sent as a one-element array; several members go as one list so the
            // parent and its subtasks are stored in a single call.
            if (members.Count == 1)
            {
                await repository.SaveChanges(new IDocument[] { document });
            }
            else
            {
                await repository.SaveChanges(members.Cast<IDocument>().ToList());
            }

            // The first member is the parent itself; only subtasks that are still new to the
            // repository or still carry changes after the save are kept for another try.
            List<TaskItem> retained = members.Skip(1).Where((TaskItem item) => NeedsStore(repository, item)).ToList();
            // Success only when the parent and every subtask stored; then the offered subtasks are
            // dropped so a later save does not send them again.
            if (!NeedsStore(repository, document) && retained.Count == 0)
            {
                TaskSubtaskCompletion.Forget(document);
                return true;
            }

            // Anything left over is remembered so that FailureMessage reports a partial save and
            // the next save retries exactly those subtasks.
            TaskSubtaskCompletion.Remember(document, retained);
            return false;
        }

        public static string FailureMessage(TaskItem document)
        {
            // A message appears only while the save left subtasks behind; null means there is
            // nothing to report.
            return document is not null && TaskSubtaskCompletion.HasRetainedChildren(document) ? PartialSaveMessage : null;
        }

        private static bool NeedsStore(IRepository repository, TaskItem task)
        {
            // A subtask needs storing while the repository still lists it as new (matched by
            // reference, not equality) or while it still has unsaved changes.
            return repository.NewItems<TaskItem>().Any((TaskItem item) => ReferenceEquals(item, task)) || task.HasChanges();
        }
    }

    /// <summary>
    /// Stable projection over loaded task rows for one search term.
    /// </summary>
    ///
    /// <remarks>
    /// The selected row and a pinned Id stay shown even when they no longer match the term. It never
    /// touches persistence.
    /// </remarks>
    public sealed class TaskShownRows
    {
        public IReadOnlyList<ITaskRow> Shown => _shown;

        public string Search => _search;

        public bool SetSearch(string value)
        {
            string normalized = value ?? string.Empty;
            // Null and empty count as the same term, so setting either twice returns false and
            // callers can skip a rebuild.
            if (string.Equals(_search, normalized, StringComparison.Ordinal))
            {
                return false;
            }

            _search = normalized;
            // Any change of term releases the pin, as PinUntilSearchChanges promises.
            _pinnedId = null;
            _selectPinned = false;
            // The selection survives a new term only if it still matches; otherwise it is cleared
            // rather than kept off-screen.
            if (_selected is not null && !TaskQuickSearch.Matches(_selected, _search))
            {
                _selected = null;
            }

            return true;
        }

        /// <summary>
        /// Keeps the row with this Id shown until the search term changes, and selects it on the
        /// next rebuild that holds it.
        /// </summary>
        public void PinUntilSearchChanges(string id)
        {
            // A null or empty Id clears the pin instead of pinning rows that have no Id.
            _pinnedId = string.IsNullOrEmpty(id) ? null : id;
            _selectPinned = _pinnedId is not null;
        }

        private string _pinnedId;
        private string _search = string.Empty;
        private bool _selectPinned;
        private IReadOnlyList<ITaskRow> _shown = Array.Empty<ITaskRow>();

        public ITaskRow Selected => _selected;

        public int RebuildCount { get; private set; }

        public bool IsShown(ITaskRow row)
        {
            return row != null && _shown.Contains(row);
        }

        /// <summary>
        /// Whether <paramref name="row"/> may become <see cref="Selected"/>: it is shown, or it
        /// carries the pinned Id.
        /// </summary>
        public bool CanSelect(ITaskRow row)
        {
            return IsShown(row) || (_pinnedId is not null && string.Equals(row?.Id, _pinnedId, StringComparison.Ordinal));
        }

        /// <summary>
        /// Selects <paramref name="row"/> when it is allowed to be selected; returns false and
        /// leaves selection untouched otherwise.
        /// </summary>
        public bool TrySelect(ITaskRow row)
        {
            // Null is always accepted, so TrySelect(null) clears the selection.
            if (row is not null && !CanSelect(row))
            {
                return false;
            }

            _selected = row;
            return true;
        }

        public void Rebuild(IEnumerable<ITaskRow> source)
        {
            // Counted even when the result is unchanged, so callers can see how many rebuilds took
            // place.
            RebuildCount++;
            List<ITaskRow> rows = new List<ITaskRow>();
            if (source is not null)
            {
                foreach (ITaskRow row in source)
                {
                    if (row is not null && Include(row))
                    {
                        rows.Add(row);
                    }
                }
            }

            _shown = rows;
            // Include already keeps the selected row, so this only clears it when the row has left
            // the source altogether.
            if (_selected is not null && !_shown.Contains(_selected))
            {
                _selected = null;
            }

            // The pinned row is selected once, on the first rebuild that holds it; later rebuilds
            // leave the user's choice alone.
            if (_selectPinned && _pinnedId is not null)
            {
                ITaskRow retained = _shown.FirstOrDefault((ITaskRow row) => string.Equals(row.Id, _pinnedId, StringComparison.Ordinal));
                if (retained is not null)
                {
                    _selectPinned = false;
                    _selected = retained;
                }
            }
        }

        private ITaskRow _selected;

        private bool Include(ITaskRow row)
        {
            // A row stays shown when it matches the term, carries the pinned Id, or is the current
            // selection, so narrowing the search never makes the selected row vanish.
            return TaskQuickSearch.Matches(row, _search) || (_pinnedId is not null && string.Equals(row.Id, _pinnedId, StringComparison.Ordinal)) || ReferenceEquals(row, _selected);
        }
    }
}
