using System.Net;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Documents;

namespace Calteto.Repository
{
    /// <summary>
    /// Retries a save automatically when it loses a concurrency race (HTTP 412 / <see cref="HttpStatusCode.PreconditionFailed"/>, the server
    /// rejecting a stale ETag).
    /// The merge itself is done by an <see cref="ISaveConflictResolver"/> found in the container. With no resolver registered
    /// the save runs once and whatever came back is returned unchanged.
    /// </summary>
    public static class SaveConflictRetry
    {
        /// <summary>
        /// how many retries of one save are allowed when the server keeps rejecting it as a
        /// concurrency 412, before giving up and reporting <see cref="GaveUpMessage"/>. 
        /// </summary>
        public const int MaxAttempts = 3;

        /// <summary>
        /// the status the user sees once retries run out.
        /// </summary>
        public const string GaveUpMessage = "This document was changed by someone else. Tried to merge 3 times. Your edits are still here; save again.";

        /// <summary>
        /// How many calls of <see cref="Run{T}"/> are active in the current async flow, so that only the outermost call
        /// takes part in the retry protocol and nested saves pass straight through.
        /// </summary>
        private static readonly AsyncLocal<int> Depth = new();

        /// <summary>
        /// true while a save with a registered resolver is running, so a failing status can be held
        /// with <see cref="HoldPreconditionStatus"/> instead of shown at once.
        /// </summary>
        public static bool ShouldHoldPreconditionStatus => _statusSlot.Value != null;

        /// <summary>
        /// set for the whole of a save with a registered resolver; it flows across awaits. False otherwise.
        /// </summary>
        private static readonly AsyncLocal<bool> Merging = new();

        /// <summary>
        /// the held status message of the outermost save with a registered resolver.
        /// Nested saves write into it, and only that outermost save publishes it.
        /// </summary>
        private static readonly AsyncLocal<StatusSlot?> _statusSlot = new();


        public static void HoldPreconditionStatus(string message)
        {
            var slot = _statusSlot.Value;
            if (slot != null && !string.IsNullOrEmpty(message))
            {
                slot.Message = message;
            }
        }

        /// <summary>
        /// Runs <paramref name="save"/> once. When a resolver is registered and the save comes back 412, the resolver
        /// prepares a merged document and the save is retried, up to <see cref="MaxAttempts"/> times.
        /// Nested calls and arguments that are not documents pass straight through to <paramref name="save"/>.
        /// </summary>
        public static async Task<(HttpStatusCode, T, bool)> Run<T>(T mine, ILocator loc, Func<T, Task<(HttpStatusCode, T, bool)>> save)
        {
            // Nested saves in the same async flow, and non-documents, go straight through so only
            // the outermost call retries.
            if (Depth.Value > 0 || mine is not IDocument)
            {
                return await save(mine);
            }

            // AsyncLocal changes made here are seen by the awaited saves this call starts, but not
            // by the caller's flow.
            Depth.Value++;
            bool merging = false;
            StatusSlot? slot = null;
            try
            {
                var resolver = Resolver(loc);
                merging = resolver != null;
                if (merging)
                {
                    slot = new StatusSlot();
                    // Nested saves share this slot, so a 412 message they hold lands here for the
                    // outer call to publish or drop.
                    _statusSlot.Value = slot;
                    Merging.Value = true;
                }

                var result = await save(mine);
                // With no resolver the first result is returned whatever its status.
                if (resolver == null) return result;

                var status = result.Item1;
                if (status == HttpStatusCode.OK || status == HttpStatusCode.Created)
                {
                    resolver.NoteSaved((IDocument)(object)mine!);
                    ClearHeld(slot);
                    return result;
                }

                int attempt = 0;
                // Only 412 loops; any other failure leaves the loop at once and is returned.
                while (result.Item1 == HttpStatusCode.PreconditionFailed)
                {                 
                    // A 412 that did not return the server's copy, or returned our own instance,
                    // cannot be merged.
                    if (result.Item2 is not IDocument theirs) break;
                    var oldMine = (IDocument)(object)mine!;
                    if (ReferenceEquals(theirs, oldMine)) break; //same instance came back, nothing to merge
                    // Counts retries, so at most MaxAttempts retries run after the first save.
                    if (attempt >= MaxAttempts) break;
                    attempt++;

                    //keep my etag unchanged across the merge preparation
                    var oldetag = oldMine.ETag;
                    // PrepareRetry may alter the ETag of the document passed in, so the old value
                    // is put back afterwards.
                    var newMine = await resolver.PrepareRetry(oldMine, theirs);
                    if (!string.Equals(oldMine.ETag, oldetag, StringComparison.Ordinal))
                    {
                        oldMine.ETag = oldetag;
                    }
                    if (newMine == null)
                    {
                        PublishHeld(loc, slot);
                        // The resolver gave up, so the held message is shown and the unmerged
                        // document is returned.
                        return (HttpStatusCode.PreconditionFailed, mine!, false);
                    }

                    //take over their etag for the retry
                    oldMine.ETag = theirs.ETag ?? "";

                    try
                    {
                        result = await save((T)(object)newMine);
                    }
                    catch (Exception)
                    {
                        // The original ETag is put back if the retry throws, then the exception is
                        // passed on.
                        oldMine.ETag = oldetag;
                        throw;
                    }


                    status = result.Item1;
                    if (status == HttpStatusCode.OK || status == HttpStatusCode.Created)
                    {
                        resolver.NoteSaved(oldMine);
                    }
                    else
                    {
                        // A failed retry restores the old ETag, so the next round starts from it
                        // again.
                        oldMine.ETag = oldetag;
                    }
                }

                if (result.Item1 == HttpStatusCode.PreconditionFailed && attempt >= MaxAttempts)
                {
                    ClearHeld(slot);
                    // Once retries run out, the held message is dropped and only the fixed give-up
                    // message is shown.
                    Report(loc, GaveUpMessage);
                    return (HttpStatusCode.PreconditionFailed, mine!, false);
                }
                if (result.Item1 == HttpStatusCode.PreconditionFailed)
                {
                    PublishHeld(loc, slot);
                }
                else
                {
                    ClearHeld(slot);
                }

                return result;
            }
            finally
            {
                if (merging)
                {
                    Merging.Value = false;
                }
                // The slot is cleared on every exit, so no held message survives into a later
                // save.
                _statusSlot.Value = null;
                // Decremented in finally so an exception cannot leave later saves treated as
                // nested.
                Depth.Value--;
            }
        }

        /// <summary>ends an attempt: publish whatever (if any) merge message the protocol left held, then clear the slot.</summary>
        private static void PublishHeld(ILocator loc, StatusSlot? slot)
        {
            // The text is read before clearing because ClearHeld wipes the same slot.
            var text = slot?.Message;
            ClearHeld(slot);
            if (!string.IsNullOrEmpty(text))
            {
                Report(loc, text!);
            }
        }

        /// <summary>drop whatever held message was there, without publishing it (the merge succeeded, or the failure happened somewhere else).</summary>
        private static void ClearHeld(StatusSlot? slot)
        {
            if (slot != null) slot.Message = null;
        }

        /// <summary>
        /// holds the status message staged during one save with a registered resolver,
        /// shared by the nested saves of that async flow
        /// </summary>
        private sealed class StatusSlot
        {
            public string Message;
        }

        /// <summary>
        /// the <see cref="ISaveConflictResolver"/> registered in the container, or null when none is
        /// (the call is then a pure pass-through).
        /// </summary>
        private static ISaveConflictResolver? Resolver(ILocator? loc)
        {
            try
            {
                // A failing lookup counts as no resolver, which turns Run into a single
                // pass-through save.
                return loc?.Current?.GetService<ISaveConflictResolver>();
            }
            catch { return null; }
        }

        /// <summary>report one merge message as an error through the container's <see cref="ISaveStatus"/>; silent when none is registered.</summary>
        private static void Report(ILocator? loc, string message)
        {
            // Errors while reporting are swallowed, so reporting can never fail the save.
            try { loc?.Current?.GetService<ISaveStatus>()?.Report(message, error: true); } catch { }
        }
    }
}
