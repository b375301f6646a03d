/*
 * Holds the state and commands behind bid screens: the current bid, its repository and its notes,
 * plus loading, saving, copying, revising and deleting within a bid's price, group and part tree.
 * Loading runs from LoadBidByNumberAsync through BidService.BidId and Locator.Repository into
 * LoadBidAsync. LoadBidAsync stores each returned document via LoadBidDocumentsAsync, binds notes
 * in SetCurrentBidDocument and fills missing hierarchy ids. It adds a default base price only when
 * the response held a single document. Most commands read CurrentBid and Repository, return early
 * when either is null, and end with NotifyUi. Long operations go through RunBusy, and subclasses
 * supply recalculation and clipboard text copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Text;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels.Abstractions;
using Calteto.Tools;

using System.Net;
using System.Net.Http;

namespace Dorririo.ViewModels.Bids
{
    /// <summary>
    /// Shared implementation for bid view models.
    /// Inherits <see cref="ViewModelRefreshBase"/> for platform glue.
    /// </summary>
    public abstract class BidsViewModelBase : ViewModelRefreshBase, IDisposable
    {
        /// <summary>
        /// One service per view model; EnsureHierarchyIds uses it to create ids for nodes that lack
        /// one, and each child's id is created from its parent's id.
        /// </summary>
        private readonly HierarchyIdService _hierarchy = new();

        private bid? _currentBid;
        /// <summary>
        /// Owned by this view model: the Notes setter disposes a set when replacing it, and Dispose
        /// releases the last one.
        /// </summary>
        private DocumentSet<bidNote>? _notes;
        private bidNote? _currentNote;
        private bool _hideZeroLinesOnSummary;
        private string? _loadMessage;

        /// <summary>
        /// Awaited after a paste; DeletePrice, DeleteGroup and DeletePart call it when their recalc
        /// flag is true.
        /// </summary>
        protected abstract Task RecalcCurrentBidCoreAsync();

        /// <summary>
        /// Used by CopyJobInfoToClipboardAsync and CopyToClipboardAsync; the host decides how text
        /// reaches the clipboard.
        /// </summary>
        protected abstract Task CopyTextToClipboardAsync(string text);

        protected BidsViewModelBase(
            ILocator locator,
            BidFunctionService bidService,
            JobFunctionService jobService,
            IInternalClipboardService internalClipboard,
            MapService mapService,
            IBrowserService browser,
            IUiNotifier notifier,
            IBusyService? busy = null)
        {
            Locator = locator;
            BidService = bidService;
            JobService = jobService;
            InternalClipboard = internalClipboard;
            MapService = mapService;
            Browser = browser;
            Notifier = notifier;
            Busy = busy;

            // Busy-state changes then refresh bindings such as IsBusy; Dispose removes this
            // handler again.
            if (Busy is not null)
                Busy.OnChange += Notify;
        }

        #region Dependencies & navigation state

        public ILocator Locator { get; }

        protected BidFunctionService BidService { get; }

        protected JobFunctionService JobService { get; }

        protected IInternalClipboardService InternalClipboard { get; }

        protected MapService MapService { get; }

        protected IBrowserService Browser { get; }

        protected IUiNotifier Notifier { get; }

        protected IBusyService? Busy { get; }

        /// <summary>
        /// Per-bid repository; LoadBidByNumberAsync replaces it before loading, and loading,
        /// saving, notes, paste and deletions do nothing while it is null.
        /// </summary>
        public virtual IRepository? Repository { get; set; }

        public virtual bid? CurrentBid
        {
            get => _currentBid;
            protected set
            {
                // Reference comparison: assigning the same instance does nothing, while a
                // different instance with equal data still raises OnCurrentBidChanged and a
                // refresh. This setter does not rebind Notes; SetCurrentBidDocument does.
                if (ReferenceEquals(_currentBid, value))
                    return;

                _currentBid = value;
                OnCurrentBidChanged(value);
                NotifyUi();
            }
        }

        public bool CurrentBidEnabled => CurrentBid is not null;

        public string? LoadMessage
        {
            get => _loadMessage;
            protected set
            {
                // Strings compare by value, so setting the same message again causes no refresh.
                if (_loadMessage == value)
                    return;

                _loadMessage = value;
                NotifyUi();
            }
        }

        public virtual DocumentSet<bidNote>? Notes
        {
            get => _notes;
            protected set
            {
                if (ReferenceEquals(_notes, value))
                    return;

                // Setting Notes to null also disposes the current set.
                _notes?.Dispose();
                _notes = value;
                NotifyUi();
            }
        }

        public virtual bidNote? CurrentNote
        {
            get => _currentNote;
            set
            {
                if (ReferenceEquals(_currentNote, value))
                    return;

                _currentNote = value;
                NotifyUi();
            }
        }

        public virtual bool HideZeroLinesOnSummary
        {
            get => _hideZeroLinesOnSummary;
            set
            {
                if (_hideZeroLinesOnSummary == value)
                    return;

                _hideZeroLinesOnSummary = value;
                NotifyUi();
            }
        }

        /// <summary>
        /// Without a busy service the view model reports not busy.
        /// </summary>
        public virtual bool IsBusy => Busy?.IsBusy ?? false;

        #endregion

        #region Contacts (customer pane)

        /// <summary>
        /// Falls back to an empty sequence when no bid is loaded or no customer is found, so
        /// bindings can enumerate without null checks.
        /// </summary>
        public IEnumerable<contact> CustomerContacts =>
            (CurrentBid is null ? null : ((prospect)bidEX.Customer(CurrentBid, Locator))?.Contacts)
            ?? Enumerable.Empty<contact>();

        public virtual contact? CurrentContact
        {
            // Derived each time from the customer's contacts by matching the bid's stored contact
            // id; null when there is no bid, no customer, no contact id or no match.
            get
            {
                if (CurrentBid is null)
                    return null;

                var customer = bidEX.Customer(CurrentBid, Locator);
                if (customer is null)
                    return null;

                var contactId = CurrentBid?.Contact?.Id;
                if (contactId is null)
                    return null;

                return customer.Contacts
                    .FirstOrDefault(c => c.Id == contactId);
            }
            set
            {
                // Clearing stores contactRecord.Empty() rather than null, so the bid keeps a
                // contact record; without a bid only a refresh happens.
                if (CurrentBid is not null)
                    CurrentBid.Contact = value ?? contactRecord.Empty();

                NotifyUi();
            }
        }

        public virtual bool CanCreateBids
        {
            get
            {
                var user = CurrentUser();
                // Needs a signed-in user with create rights on "Bids"; NewNote relies on this too.
                return user is not null && CardsAuthorization.IsCreateAuthorized(user, "Bids");
            }
        }

        #endregion

        #region Loading & saving

        /// <summary>Resolve a bid number and open its bid and repository.</summary>
        public virtual async Task LoadBidByNumberAsync(string bidNumber)
        {
            // An empty number leaves the current bid, repository and message untouched.
            if (bidNumber.IsEmpty())
                return;

            // Cleared first so a failed lookup does not keep the previous bid or message on
            // screen; setting CurrentBid to null also raises OnCurrentBidChanged(null).
            LoadMessage = null;
            CurrentBid = null;

            await RunBusy(async () =>
            {
                try
                {
                    var bidId = await BidService.BidId(bidNumber);
                    // An empty id means not found; the repository is not replaced in that case.
                    if (bidId.IsEmpty())
                    {
                        LoadMessage = $"Bid '{bidNumber}' was not found.";
                        Notifier.Warning(LoadMessage);
                        return;
                    }

                    // Must be set before LoadBidAsync, which returns at once without a repository.
                    Repository = Locator.Repository(bidNumber);
                    await LoadBidAsync(bidId);

                    if (CurrentBid is null)
                    {
                        // LoadBidAsync catches its own exceptions, so a failed load arrives here
                        // as a null CurrentBid; ??= keeps any message already set.
                        LoadMessage ??= $"Bid '{bidNumber}' could not be loaded.";
                        Notifier.Warning(LoadMessage);
                    }
                }
                catch (Exception ex) when (IsBidAccessDenied(ex))
                {
                    LoadMessage = "You don't have access to this bid.";
                    Notifier.Warning(LoadMessage);
                }
                catch (Exception ex)
                {
                    LoadMessage = $"Error loading bid: {HttpUserMessage.ForDisplay(ex)}";
                    Notifier.Error(LoadMessage);
                }
            });

            // Runs after the busy block, so the final message and busy state are shown together.
            NotifyUi();
        }

        /// <summary>Load a bid into <see cref="Repository"/> and set <see cref="CurrentBid"/>.</summary>
        public virtual async Task LoadBidAsync(string id)
        {
            if (Repository is null)
                return;

            try
            {
                // The count is of every document in the load response, not only prices.
                var (loadedBid, loadedDocumentCount) = await LoadBidDocumentsAsync(id);
                if (loadedBid is null)
                    return;

                // Goes through SetCurrentBidDocument rather than the setter so notes are bound to
                // this bid in the same step.
                SetCurrentBidDocument(loadedBid);

                EnsureHierarchyIds(loadedBid);

                // Only create a default price when the load response included the bid root alone
                // (new/unsaved bid). Loaded bids with zero prices must not get a second Base Price.
                if (loadedDocumentCount == 1)
                    CreateDefaultPriceIfMissing(loadedBid);

                // Refreshes the bid's latest status note text from the notes just loaded.
                UpdateLatestNotes();
            }
            catch (Exception ex)
            {
                Notifier.Error($"Error loading bid documents: {ex.Message}");
            }
        }

        /// <summary>
        /// Re-evaluated on every read against the current user.
        /// </summary>
        public bool MaySave => BidSaveAuthorization.MaySave(CurrentUser());

        public virtual async Task SaveAsync()
        {
            await RunBusy(async () =>
            {
                if (Repository is null)
                    return;

                // Without save rights the repository's edits are discarded first, so SaveChanges
                // persists only what DiscardEdits leaves.
                if (!MaySave)
                    BidSaveAuthorization.DiscardEdits(Repository);

                await Repository.SaveChanges();
                NotifyUi();
            });
        }

        #endregion

        #region Clipboard, map, recalc

        public void CopyBid()
        {
            if (CurrentBid is not null)
                InternalClipboard.CopyItem(CurrentBid);
        }

        public async Task PasteBidAsync()
        {
            if (Repository is null || CurrentBid is null)
                return;

            // Only the first bid on the internal clipboard is used; nothing happens when it holds
            // none.
            var paste = InternalClipboard.PasteItem<bid>();
            var source = paste.FirstOrDefault();
            if (source is null)
                return;

            await RunBusy(async () =>
            {
                // Existing prices are removed with recalc false so recalculation runs once, after
                // the paste.
                foreach (var price in bidEX.Prices(CurrentBid, Locator).FinalizeList())
                    DeletePrice(price, false);

                // Each source price is copied under the current bid through PasteChildAsync; when
                // no user is signed in, GetCopyService returns null and nothing is copied.
                foreach (var price in bidEX.Prices(source, Locator).FinalizeList())
                    await PasteChildAsync(CurrentBid, price);

                // Header values come last, then one recalculation covers the deleted and pasted
                // prices.
                CopyHeaderForPaste(source, CurrentBid);
                await RecalcCurrentBidCoreAsync();
            });

            NotifyUi();
        }

        public void RoundPriceChanged()
        {
            if (CurrentBid is null)
                return;

            // Pushes the bid's RoundPrice flag down to every price of the bid.
            foreach (var price in bidEX.Prices(CurrentBid, Locator))
                price.RoundPrice = CurrentBid.RoundPrice;

            NotifyUi();
        }

        public void UpdateCustomer()
        {
            var bid = CurrentBid;
            if (bid is not null)
                bidEX.UpdateCustomer(bid, Locator);

            NotifyUi();
        }

        public void UpdateLatestNotes()
        {
            if (CurrentBid is not null)
                CurrentBid.RefreshLatestStatusNote(BidNoteEX.LatestStatusNote(CurrentBid, Locator) ?? string.Empty);

            NotifyUi();
        }

        public bidNote? NewNote()
        {
            var bid = CurrentBid;
            // Notes need a loaded bid, a repository and create rights; otherwise null is returned
            // and nothing is stored.
            if (bid is null || Repository is null || !CanCreateBids)
                return null;

            var note = new bidNote();
            // The note is marked new, linked to the bid by bidId, stored as new and selected.
            note.SetAsNew();
            note.bidId = bid.Id;
            Repository.StoreNew(note);
            CurrentNote = note;
            NotifyUi();
            return note;
        }

        public void DeleteNote()
        {
            var user = CurrentUser();
            if (Repository is null || CurrentBid is null || CurrentNote is null || user is null)
                return;

            // Only a note of the current bid created by the current user is deleted; in every case
            // that gets past the guard the selection is cleared.
            if (CurrentNote.bidId == CurrentBid.Id && CurrentNote.createdById == user.Id)
                Repository.Delete(CurrentNote);

            CurrentNote = null;
            NotifyUi();
        }

        public async Task UpdateJobIdAsync()
        {
            var bid = CurrentBid;
            if (bid is null)
                return;

            // An empty job number clears the link; an unknown number also ends as an empty id
            // through the ?? fallback.
            if (bid.jobNumber.IsEmpty())
            {
                bid.jobId = string.Empty;
            }
            else
            {
                bid.jobId = await JobService.JobId(bid.jobNumber) ?? string.Empty;
            }

            NotifyUi();
        }

        /// <summary>
        /// Job price lines for the bid tab combo — same data as the Jobs tab search, flattened per job price.
        /// </summary>
        public async Task<IReadOnlyList<JobPriceChoice>> SearchJobPricesAsync(
            string? typed,
            CancellationToken cancellationToken = default)
        {
            // Cancellation is checked on entry, after the search and before each job's price load;
            // the job service calls themselves get no token.
            cancellationToken.ThrowIfCancellationRequested();

            // Blank input falls back to the bid's job number. Example: typed null and jobNumber "
            // 7 " gives "7", shorter than two characters, so an empty list returns.
            var text = string.IsNullOrWhiteSpace(typed) ? CurrentBid?.jobNumber : typed;
            text = text?.Trim() ?? string.Empty;

            if (text.Length < 2)
                return [];

            var lookup = BidJobLink.JobNumberSearchText(text);
            var parameters = new JobQueryParameters { Number = lookup };
            var found = await JobService.FindJobs(parameters);
            cancellationToken.ThrowIfCancellationRequested();
            // Null results become an empty list, and at most 8 jobs are kept, so at most 8 price
            // loads follow.
            var jobs = found?
                .Where(j => j is not null)
                .Take(8)
                .ToList()
                ?? new List<job>();

            var extras = new List<jobExtra>();
            foreach (var job in jobs)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Prices are loaded by job id, so jobs without one are skipped.
                if (string.IsNullOrEmpty(job.Id))
                    continue;

                var lines = await JobService.LoadJobPrices(job.Id);
                if (lines is not null)
                    extras.AddRange(lines);
            }

            // Choices are built from the trimmed text, not from the lookup string sent to the
            // search.
            return BidJobLink.ListJobLinkChoices(text, jobs, extras);
        }

        public async Task UpdateMainBidIdAsync()
        {
            var bid = CurrentBid;
            if (bid is null)
                return;

            // Same pattern as UpdateJobIdAsync; an access-denied lookup clears the id and warns,
            // while other exceptions reach the caller.
            if (bid.mainBidNumber.IsEmpty())
            {
                bid.mainBidId = string.Empty;
            }
            else
            {
                try
                {
                    bid.mainBidId = await BidService.BidId(bid.mainBidNumber) ?? string.Empty;
                }
                catch (Exception ex) when (IsBidAccessDenied(ex))
                {
                    bid.mainBidId = string.Empty;
                    Notifier.Warning("You don't have access to this bid.");
                }
            }
            NotifyUi();
        }

        public Task CopyJobInfoToClipboardAsync()
        {
            var info = CurrentBid is not null ? bidEX.GetJobInfo(CurrentBid) : null;
            // Copies only when a bid is loaded and its job info is non-empty; otherwise returns a
            // completed task.
            return info is not null && info.NotEmpty()
                ? CopyTextToClipboardAsync(info)
                : Task.CompletedTask;
        }

        public Task CopyToClipboardAsync(string text) => CopyTextToClipboardAsync(text);

        public void OpenMap()
        {
            // Does nothing unless the bid has an address.
            if (CurrentBid?.address is { } destination)
                MapService.OpenMap(destination);
        }

        public async Task OpenMapDistanceAsync()
        {
            if (CurrentBid?.address is not { } destination)
                return;

            // Measures from a clone of the company's address to the bid's address; nothing opens
            // without a company address.
            var source = (await IDocumentAutoLocatorEX.GetCompany(Locator))?.CloneAddress();
            if (source is null)
                return;

            MapService.OpenMapDistance(source, destination);
        }

        public void OpenMapCityHall()
        {
            if (CurrentBid?.address is { } destination)
                MapService.OpenMapCityHall(destination);
        }

        /// <summary>Opens the email client with bid and contact context.</summary>
        public virtual async Task EmailAsync()
        {
            if (CurrentBid is not { } bid)
                return;

            // Recipients come from PurchaseOrderExtensions.GetEmail for the bid.
            var to = FormatMailtoRecipients(PurchaseOrderExtensions.GetEmail(bid, Locator));
            // Subject falls back from the bid name to its number to "Bid", escaped for the URI.
            var subject = Uri.EscapeDataString(bid.name ?? bid.number ?? "Bid");
            var body = Uri.EscapeDataString(await BuildEmailBodyAsync());
            // With no recipients the address part of the mailto is left empty, so the mail client
            // opens with only subject and body.
            var uri = to.NotEmpty()
                ? $"mailto:{to}?subject={subject}&body={body}"
                : $"mailto:?subject={subject}&body={body}";

            Browser.OpenUrl(uri);
        }

        private static string FormatMailtoRecipients(string? addresses)
        {
            // A blank list yields an empty string, which EmailAsync treats as having no
            // recipients.
            if (string.IsNullOrWhiteSpace(addresses))
                return string.Empty;

            // Escape each address but keep commas: mailto expects raw comma-separated recipients.
            return string.Join(
                ",",
                addresses
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(address => Uri.EscapeDataString(address).Replace("%40", "@", StringComparison.Ordinal)));
        }

        #endregion

        #region Commands

        public async Task<job?> CreateJobFromBidAsync()
        {
            var bid = CurrentBid;
            if (bid is null)
                return null;

            var user = CurrentUser();
            // Two rights are needed: creating jobs, and saving bids, because the bid is awarded
            // and saved after the job is created.
            if (user is null || !CardsAuthorization.IsCreateAuthorized(user, "Jobs"))
            {
                Notifier.Warning("You are not authorized to create jobs.");
                return null;
            }

            if (!BidSaveAuthorization.MaySave(user))
            {
                Notifier.Warning("You are not authorized to save bids.");
                return null;
            }

            try
            {
                // The new job is obtained, filled from the bid and saved before its base price is
                // built from it.
                var newJob = await JobService.GetNewJob();
                if (newJob is null)
                    return null;

                BidJobLink.FillNewJob(newJob, bid);
                await JobService.SaveDocument(newJob);

                var basePrice = BidJobLink.CreateBaseJobPrice(newJob, bid, null);
                var (_, createdPrice, saved) = await JobService.SaveDocument(basePrice);

                // Prefers the saved price returned by the service when it has an id; if saved
                // without a usable result the local basePrice is used; if not saved, null.
                // Example: saved true and createdPrice null gives basePrice.
                var price = saved && createdPrice is not null && !string.IsNullOrEmpty(createdPrice.Id)
                    ? createdPrice
                    : saved ? basePrice : null;

                // The job is still awarded to the bid without a price, and the success message
                // below follows this error.
                if (price is null)
                    Notifier.Error($"Created job {newJob.number}, but its job price was not saved.");

                BidJobLink.AwardBidToJob(bid, newJob, price);
                // The bid is saved directly through BidService, not through Repository.
                await BidService.SaveDocument(bid);

                Notifier.Success($"Created job {newJob.number}.");
                NotifyUi();
                await OnJobCreatedAsync(newJob);
                return newJob;
            }
            catch (Exception ex)
            {
                Notifier.Error($"Error creating job: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Creates a new numbered bid with copied header and contents in its own repository;
        /// returns its number, or null when a precondition fails or no new bid is issued.
        /// </summary>
        public async Task<string?> SaveAsAsync()
        {
            var oldBid = CurrentBid;
            if (oldBid is null || Repository is null)
                return null;

            var user = CurrentUser();
            if (user is null || !BidSaveAuthorization.MaySave(user))
                return null;

            string? newNumber = null;

            // newNumber is set inside the busy block, so it stays null if the block returns early.
            await RunBusy(async () =>
            {
                var newBid = await BidService.GetNewBid();
                if (newBid is null)
                    return;

                CopyNewBidHeader(oldBid, newBid);
                await BidService.SaveDocument(newBid);

                // The copy gets its own repository keyed by the new number; Repository and
                // CurrentBid stay on the old bid, and hosts can switch in OnNewBidCreatedAsync.
                var newRepo = Locator.Repository(newBid.number);
                newRepo.StoreItem(newBid);

                new BidCopyService(Locator, newRepo, user).CopyBid(oldBid, newBid);
                await newRepo.SaveChanges();

                newNumber = newBid.number;
                Notifier.Success($"Created bid {newBid.number}.");
                await OnNewBidCreatedAsync(newBid);
            });

            return newNumber;
        }

        public async Task<string?> SaveRevisionAsync()
        {
            var oldBid = CurrentBid;
            if (oldBid is null || Repository is null)
                return null;

            var user = CurrentUser();
            if (user is null || !BidSaveAuthorization.MaySave(user))
                return null;

            string? newNumber = null;

            await RunBusy(async () =>
            {
                // The old bid is marked superseded and saved before a revision is requested, so it
                // stays superseded even if NextBidRevision returns null.
                oldBid.MarkSuperseded();
                await BidService.SaveDocument(oldBid);

                var newBid = await BidService.NextBidRevision(oldBid.number);
                if (newBid is null)
                    return;

                // revision: true lets the header copy and IsRevision treat the new bid as a
                // revision of the old one.
                CopyNewBidHeader(oldBid, newBid, revision: true);
                await BidService.SaveDocument(newBid);

                var newRepo = Locator.Repository(newBid.number);
                newRepo.StoreItem(newBid);

                new BidCopyService(Locator, newRepo, user).CopyBid(oldBid, newBid);
                await newRepo.SaveChanges();

                newNumber = newBid.number;
                Notifier.Success($"Created revision {newBid.number}.");
                await OnNewBidCreatedAsync(newBid);
            });

            return newNumber;
        }

        #endregion

        #region Hierarchy & deletions

        /// <summary>
        /// Builds an active base price from the bid's rates with a main group beneath it; both are
        /// stored as new only when a repository exists, but the price is returned either way.
        /// </summary>
        public bidPrice CreateDefaultPrice(IBid b)
        {
            var price = new bidPrice();
            price.SetNewId();
            price.bidId = b.Id;
            price.UpdateRates((IBidRates)b);
            price.IncludeInBase = true;
            price.fob = b.fob;
            price.Name = "Base Price";
            price.number = b.number;
            price.IsActive = true;
            price.IsBase = true;
            price.IncludeInBase = true;
            price.useDifferentRates = false;
            price.RoundPrice = true;

            CreateMainGroup(b, price);
            Repository?.StoreNew(price);
            return price;
        }

        /// <summary>
        /// parentId ties the group to the price, and bidId is copied from the price so queries by
        /// bid find the group.
        /// </summary>
        public bidGroup CreateMainGroup(IBid b, bidPrice price)
        {
            var group = new bidGroup();
            group.SetNewId();
            group.parentId = price.Id;
            group.quan = 1;
            group.IsActive = true;
            group.bidId = price.bidId;
            group.mark = "Scope1 Costs";
            Repository?.StoreNew(group);
            return group;
        }

        /// <summary>
        /// Walks the tree from the bid down, pre-order, so each parent has an id before its
        /// children need it; StartMapping and EndMapping bracket each node, with EndMapping in
        /// finally so it runs even on an exception.
        /// </summary>
        public void EnsureHierarchyIds(IBid bid)
        {
            bid.StartMapping();
            try
            {
                // Only missing ids are filled, so existing ids survive reloads.
                if (bid.HierarchyId.IsEmpty())
                    bid.HierarchyId = _hierarchy.CreateHierarchyId(null);

                foreach (var child in bidPartEX.Children((IBidItem)bid, Locator))
                    EnsureHierarchyIds(bid, child);
            }
            finally
            {
                bid.EndMapping();
            }
        }

        private void EnsureHierarchyIds(IBidItem parent, IBidItem child)
        {
            child.StartMapping();
            try
            {
                // A child's id is derived from its parent's id, which the previous level has
                // already ensured.
                if (child.HierarchyId.IsEmpty())
                    child.HierarchyId = _hierarchy.CreateHierarchyId(parent.HierarchyId);

                foreach (var nested in bidPartEX.Children(child, Locator))
                    EnsureHierarchyIds(child, nested);
            }
            finally
            {
                child.EndMapping();
            }
        }

        /// <summary>
        /// Deletes the price, then cascades into its groups with recalc false so only this
        /// top-level call triggers recalculation.
        /// </summary>
        public void DeletePrice(bidPrice price, bool recalc = true)
        {
            if (Repository is null)
                return;

            Repository.Delete(price);
            // Groups are materialized with ToList before any of them is deleted.
            foreach (var group in bidPriceEX.Groups(price, Locator).ToList())
                DeleteGroup(group, false);

            if (recalc)
                RecalcCurrentBidCoreAsync();
        }

        /// <summary>
        /// Cascades into nested parts and groups; children of other types are not deleted.
        /// </summary>
        private void DeleteGroup(bidGroup group, bool recalc = true)
        {
            if (Repository is null)
                return;

            Repository.Delete(group);
            foreach (var child in bidPartEX.Children(group, Locator).FinalizeList())
            {
                if (child is bidPart part)
                    DeletePart(part, false);
                if (child is bidGroup g)
                    DeleteGroup(g, false);
            }

            if (recalc)
                RecalcCurrentBidCoreAsync();
        }

        private void DeletePart(bidPart part, bool recalc = true)
        {
            if (Repository is null)
                return;

            Repository.Delete(part);
            if (recalc)
                RecalcCurrentBidCoreAsync();
        }

        #endregion

        #region Support

        /// <summary>
        /// Returns the bid together with the response's document count, which LoadBidAsync uses to
        /// decide on a default price.
        /// </summary>
        protected async Task<(bid? bid, int loadedDocumentCount)> LoadBidDocumentsAsync(string id)
        {
            if (Repository is null)
                return (null, 0);

            var response = (await BidService.LoadBid(id)).ToList();

            bid? loaded = null;
            foreach (var item in response)
            {
                if (item is bid b)
                    loaded = b;

                // When the repository hands back a bid instance, that instance wins over the raw
                // one; with several bids in the response the last one wins.
                if (Repository.StoreDocument(item) is bid stored)
                    loaded = stored;
            }
            // Fallback when the response held no bid: load the bid alone and store it. The count
            // still reflects the original response, so a default price follows only when that
            // response had exactly one document. Example: bid alone gives 1; bid, price and group
            // give 3.
            if (loaded is null)
            {
                loaded = (await BidService.LoadBids([id])).FirstOrDefault();
                if (loaded is not null)
                    loaded = Repository.StoreItem(loaded);
            }

            return (loaded, response.Count);
        }

        /// <summary>
        /// Skips the setter's reference check, so reloading the same instance still rebinds notes,
        /// raises OnCurrentBidChanged and refreshes.
        /// </summary>
        protected void SetCurrentBidDocument(bid bid)
        {
            _currentBid = bid;
            BindNotes(bid);
            OnCurrentBidChanged(bid);
            NotifyUi();
        }

        protected bidPrice? CreateDefaultPriceIfMissing(IBid b)
        {
            // Any existing child means no default price is created and null is returned.
            using var children = bidPartEX.Children(b, Locator);
            if (children.Any())
                return null;

            var price = CreateDefaultPrice(b);
            return price;
        }

        protected void CopyNewBidHeader(bid oldBid, bid newBid, bool revision = false)
        {
            BidJobLink.CopyBidHeader(oldBid, newBid, revision);
            // Status history is cleared so it is not carried over from the old bid.
            newBid.StatusHistory.Clear();
            // The new bid starts with no status history and New status instead of inheriting
            // the old one.
            newBid.Status = BidStatus.NEW;
            // Points back to the first bid of a chain. Example: A saved as B gets A's id; B
            // revised as C carries A's id from B.
            newBid.originalBidId = oldBid.originalBidId.IsEmpty() ? oldBid.Id : oldBid.originalBidId;
            newBid.IsRevision = revision;
            newBid.ClearRepositories();
        }

        /// <summary>
        /// Returns the current bid first, then its prices, groups, parts, item links and nests,
        /// each selected by matching bidId; empty when no bid or repository is loaded.
        /// </summary>
        protected List<object> CollectBidHierarchy()
        {
            if (CurrentBid is null || Repository is null)
                return new List<object>();

            var bidId = CurrentBid.Id;
            var list = new List<object> { CurrentBid };

            list.AddRange(Repository.Query<bidPrice>(p => p.bidId == bidId));
            list.AddRange(Repository.Query<bidGroup>(g => g.bidId == bidId));
            list.AddRange(Repository.Query<bidPart>(p => p.bidId == bidId));
            list.AddRange(Repository.Query<bidItemLink>(l => l.bidId == bidId));
            list.AddRange(Repository.Query<bidNest>(n => n.bidId == bidId));

            return list;
        }

        protected virtual void BindNotes(bid bid)
        {
            if (Repository is null)
                return;

            // The repository's cached set filtered by bid id replaces the old set, which the Notes
            // setter disposes.
            Notes = Repository.CacheDocumentSet<bidNote>(n => n.bidId == bid.Id);
        }

        protected virtual void OnCurrentBidChanged(bid? bid)
        {
        }

        protected virtual Task OnJobCreatedAsync(job job) => Task.CompletedTask;

        protected virtual Task OnNewBidCreatedAsync(bid newBid) => Task.CompletedTask;

        /// <summary>Hosts may reload navigation tile / title.</summary>
        protected virtual void NotifyUi() => Notify();

        /// <summary>
        /// With a busy service the action runs inside its While; otherwise it runs directly.
        /// </summary>
        protected virtual Task RunBusy(Func<Task> action) =>
            Busy?.While(action) ?? action();

        /// <summary>
        /// Walks the InnerException chain. Example: a wrapper whose inner exception is an
        /// HttpRequestException with status 401 counts as denied; any other status code does not.
        /// </summary>
        private static bool IsBidAccessDenied(Exception ex)
        {
            for (var current = ex; current is not null; current = current.InnerException)
            {
                if (current is BidAccessDeniedException)
                    return true;

                if (current is HttpRequestException http
                    && http.StatusCode == HttpStatusCode.Unauthorized)
                    return true;
            }

            return false;
        }

        protected virtual user? CurrentUser() => Locator.Current.CurrentUser();

        /// <summary>
        /// A new copy service per call, bound to the current repository and user; null when either
        /// is missing.
        /// </summary>
        protected BidCopyService? GetCopyService()
        {
            var user = CurrentUser();
            if (Repository is null || user is null)
                return null;

            return new BidCopyService(Locator, Repository, user);
        }

        protected virtual async Task PasteChildAsync(IBidItem parent, IBidItem child)
        {
            var copyService = GetCopyService();
            if (copyService is not null)
                await copyService.CopyToAsync(child, parent);
        }

        /// <summary>
        /// Builds contact first name with a comma, blank lines, bid name, blank line, user email
        /// and a bid number line; without a bid the body is an empty string.
        /// </summary>
        protected async Task<string> BuildEmailBodyAsync()
        {
            var body = new StringBuilder();
            if (CurrentBid is { } bid)
            {
                if (CurrentContact is { } contact)
                {
                    body.Append(contact.FirstName());
                    body.Append(',');
                }

                body.AppendLine();
                body.AppendLine();
                body.AppendLine(bid.name);
                body.AppendLine();
                body.AppendLine(CurrentUser()?.Email);
                body.AppendLine($"YIW# {bid.number}");
            }

            return await Task.FromResult(body.ToString());
        }

        private static void CopyHeaderForPaste(bid source, bid target)
        {
            BidJobLink.PasteBidHeader(source, target);
        }

        #endregion

        /// <summary>
        /// Removes the busy handler added in the constructor and disposes the current notes set.
        /// </summary>
        public virtual void Dispose()
        {
            if (Busy is not null)
                Busy.OnChange -= Notify;

            _notes?.Dispose();
        }
    }
}
