/*
 * Extension methods that read, pick and copy the parts that belong to an assembly. Both Parts
 * overloads draw from the locator's part data filtered by assemblyId, and firstMember,
 * longestMember and mainmember choose one part from those sets. Copy and CopyTo build a new
 * assembly and copy each part so that it points at the new assembly's Id and jobId. Methods that
 * open a DocumentSet only to read it dispose of it with using as soon as they are done.
 */
using Cards.Tools;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents
{
    public static class AssemblyEX
    {

        public static DocumentSet<part> Parts(this IAssembly asm, ILocator loc)
        {
            // Passes assemblyId as the first selector to RefreshQuery, alongside the filter that
            // keeps only parts whose assemblyId equals this assembly's Id.
            return asm.RefreshQuery<part, string>(p => p.assemblyId, p => p.assemblyId == asm.Id, loc);
        }

        public static DocumentSet<partVM> Parts(this IAssemblyVM asm, ILocator loc)
        {
            // AutoRefresh re-runs the filter when a cached part's assemblyId changes, so a part
            // moved into or out of this assembly enters or leaves the set; each match is wrapped
            // in a new partVM.
            return loc.GetCache<part>()
                .Connect()
                .AutoRefresh(p => p.assemblyId)
                .Filter(p => p.assemblyId == asm.Id)
                .Transform(p => new partVM(p, loc))
                .DocumentSet();
        }

        public static drawing Drawing(this assembly asm, ILocator loc)
        {
            return loc.CacheItem<drawing>(asm.drawingId);
        }

        public static part firstMember(this assembly asm, ILocator loc)
        {
            // Yields null when the assembly has no parts; the set is disposed once the first part
            // is read.
            using var parts = asm.Parts(loc);
            return parts.FirstOrDefault();
        }

        public static void AddPart(this assembly asm, part p, ILocator loc)
        {
            // Both ids are set before StoreNew so that the stored part is already linked to this
            // assembly and its job.
            p.assemblyId = asm.Id;
            p.jobId = asm.jobId;
            asm.StoreNew(p, loc);
        }

        public static partVM? longestMember(this assemblyVM asm)
        {
            int max;
            using var parts = asm.parts;
            // Max throws on an empty sequence, so the empty case returns first; with lengths 10,
            // 24, 24 max is 24 and the first part of length 24 is returned.
            if (parts.Count == 0) return null;
            max = parts.Max(p => p.length);
            // Find the longest part so we can use it's info for the alternate mark length for the length tool.
            return parts.FirstOrDefault(p => p.length == max);

        }

        /// <summary>
        /// Prefers the first part whose trimmed mark equals the assembly's trimmed mark; if none
        /// matches it returns the longest part, and if that length is 0 it returns the first part.
        /// </summary>
        public static partVM? mainmember(this assemblyVM asm)
        {
            if (asm == null) return null;

            var parts = asm.parts.ToList();
            if (parts.Count == 0) return null;

            partVM chosen = parts[0];
            partVM longest = parts[0];

            for (int i = 0; i < parts.Count; i++)
            {
                partVM p = parts[i];

                // Null marks compare equal, so when the assembly mark is null a part with a null
                // mark matches; with asm mark "B1 " and part marks "B2", "B1" the second part is
                // returned.
                if (p.mark?.Trim() == asm.mark?.Trim()) return p;

                // track longest in the same pass
                if (p.length > longest.length)
                    longest = p;
            }

            // If nothing matched asm.mark → fall back to longest
            if (longest.length != 0)
                return longest;

            // Reached only when no mark matched and the longest length is 0; longest is replaced
            // only on a strictly greater length, so ties keep the earlier part.
            return chosen;
        }


        /// <summary>
        /// Clones the assembly with a new identity and clears its superseded state, then copies
        /// each part and attaches it through AddPart, which stores it; returns the clone together
        /// with the stored part copies.
        /// </summary>
        public static (assembly clone, IEnumerable<part> members) Copy(this assembly a, ILocator loc)
        {
            assembly ac = DocumentCopier.CloneNew(a);
            TakeoffRevision.ClearSuperseded(ac);
            var members = new List<part>();
            using var parts = a.Parts(loc);
            foreach (var p in parts)
            {
                var pc = partEX.Copy(p);
                ac.AddPart(pc, loc);
                members.Add(pc);
            }
            return (ac, members);
        }

        /// <summary>
        /// Builds a fresh assembly with a new Id under the target drawing and that drawing's job,
        /// carrying over only quan, mark and name; fields such as fob, phase and status keep their
        /// defaults.
        /// </summary>
        public static (assembly clone, IEnumerable<part> members) CopyTo(this assembly a, drawing dwg, ILocator loc)
        {
            assembly ac = new();
            ac.SetNewId();
            ac.jobId = dwg.jobId;
            ac.drawingId = dwg.Id;
            ac.quan = a.quan;
            ac.mark = a.mark;
            ac.name = a.name;
            ac.superseded = false;

            using var parts = a.Parts(loc);
            var members = new List<part>();
            foreach (var p in parts)
            {
                // The part copies are returned but not stored here.
                part pc = p.CopyTo(ac, loc);
                members.Add(pc);
            }

            return (ac, members);
        }

        public static part CopyTo(this part p, assembly a, ILocator loc)
        {
            part copy = partEX.Copy(p);
            copy.assemblyId = a.Id;
            copy.jobId = a.jobId;
            // The sort number is taken from the target assembly's takeoff set, so copies are
            // numbered after the parts already there.
            copy.sortNumber = a.TakeoffSet(loc).NextPartSort();
            return copy;
        }
    }



}
