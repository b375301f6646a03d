/*
 * Extension methods that link a part to its assembly, drawing, part definition and job through the
 * locator's caches. ConjurePartDef makes sure a part points at a definition with its mark: it
 * reuses the cached one, links to another with the same job and mark, or creates and stores a new
 * one. UpdateTotalQuantity gathers a definition's parts with their assemblies and drawings and
 * stores the piece count from TakeoffRevision. UpdateQuan sets a part's quantity from its
 * assembly's quantity.
 */
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class partEX
    {
        public static assembly assembly(this part p, ILocator loc)
        {
            return p.GetCache<assembly>(loc).Find(p.assemblyId);
        }

        public static drawing drawing(this part p, ILocator loc)
        {
            return p.assembly(loc)?.Drawing(loc);
        }

        /// <summary>
        /// The part's own fob flag wins; otherwise the assembly's flag is used, and a part without
        /// an assembly is not fob.
        /// </summary>
        public static bool IsFob(this part p, ILocator loc)
        {
            if (p.fob) return true;
            return p.assembly(loc)?.IsFob() ?? false;
        }

        public static bool IsFob(this assembly a)
        {
            if (a.fob) return true;
            return false;
        }

        /// <summary>
        /// Parts with no assembly add nothing to the assembly list, and assemblies with no drawing
        /// add nothing to the drawing list, so the three lists can differ in length and do not line
        /// up by index. Parts sharing an assembly add it more than once.
        /// </summary>
        public static void UpdateTotalQuantity(this IPartDef def, ILocator loc)
        {
            List<part> parts = def.Parts(loc).ToList();
            List<assembly> assemblies = new List<assembly>();
            List<drawing> drawings = new List<drawing>();
            foreach (part p in parts)
            {
                assembly a = p.assembly(loc);
                if (a == null) continue;
                assemblies.Add(a);
                drawing d = a.Drawing(loc);
                if (d == null) continue;
                drawings.Add(d);
            }
            def.totalquan = TakeoffRevision.PieceQuantity(parts, assemblies, drawings);
        }

        /// <summary>
        /// The copy keeps every cloned field except the mark and job id, which are replaced.
        /// </summary>
        public static partdef Clone(this partdef d, string mark, job job)
        {
            partdef copy = d.CloneNew<partdef>();
            copy.mark = mark;
            copy.jobId = job.Id;
            return copy;
        }

        public static partdef PartDef(this part p, ILocator loc)
        {
            return loc.CacheItem<partdef>(p.defId);
        }

        /// <summary>
        /// When no cached definition exists, it links to one found by job and mark or creates and
        /// stores a new one. When the cached definition's trimmed mark differs, it renames that
        /// definition if no other has the part's mark, which changes it for every part sharing it,
        /// or else relinks the part. When the marks match, it only corrects defId.
        /// </summary>
        public static partdef ConjurePartDef(this part p, ILocator loc)
        {
            partdef defin = p.PartDef(loc);
            if (defin == null)
            {
                defin = p.LookupDef(loc);
                if (defin != null)
                {
                    p.defId = defin.Id;
                }
                else
                {
                    defin = p.NewPartDef();
                    p.StoreNew(defin, loc);
                }
            }
            else if (defin.mark.TrimNull() != p.mark.TrimNull())
            {
                partdef? check = p.LookupDef(loc);
                if (check == null)
                {
                    defin.mark = p.mark;
                    return defin;
                }
                else // Link instead
                {
                    p.defId = check.Id;
                    return check;
                }
            }
            else
            {
                if(p.defId != defin.Id)
                {
                    p.defId = defin.Id;
                }
            }
            return defin; 
        }

        /// <summary>
        /// Copies the part's job, mark, type, size, grade and length into a new definition with a
        /// fresh id, and points the part at it before it is stored.
        /// </summary>
        private static partdef NewPartDef(this part p)
        {
            partdef pd = new partdef();
            pd.SetNewId();
            pd.jobId = p.jobId;
            pd.mark = p.mark;
            pd.type= p.type;
            pd.size = p.size;
            pd.grade = p.grade;
            pd.length = p.length;
            p.defId = pd.Id;
            return pd;
        }

        /// <summary>
        /// Marks are compared after TrimNull; if several definitions match, the first one returned
        /// is used.
        /// </summary>
        private static partdef? LookupDef(this part p, ILocator loc)
        {
            return loc.CacheQuery<partdef>(pd => pd.jobId == p.jobId && pd.mark.TrimNull() == p.mark.TrimNull()).FirstOrDefault();
        }

        public static job job(this IPartDef p, ILocator loc)
        {
            return loc.CacheItem<job>(p.jobId);
        }

        public static DocumentSet<part> Parts(this IPartDef pd, ILocator loc)
        {
            return loc.RefreshQuery<part>(i => i.defId,p => p.defId == pd.Id);
        }

        /// <summary>
        /// Returns 0 when the part has no cached definition.
        /// </summary>
        public static int length(this part p, ILocator loc)
        {
            return p.PartDef(loc)?.length ?? 0;
        }

        public static job Job(this part p, ILocator loc)
        {
            return loc.CacheItem<job>(p.jobId);
        }

        public static jobExtra JobExtra(this IJobItem p, ILocator loc)
        {
            return p.GetParent<jobExtra>(loc);
        }
        /// <summary>
        /// The clone has its superseded state cleared.
        /// </summary>
        public static part Copy(this part part)
        {
            part c = part.CloneNew<part>();
            c.ClearSuperseded();
            return c;
        }



        /// <summary>
        /// Skipped while deserializing or when the part has no assembly; otherwise the quantity is
        /// the assembly's times the value, e.g. 3 assemblies × 4 per assembly = 12.
        /// </summary>
        public static void UpdateQuan(this part p, int value, ILocator loc)
        {
            if (p.IsDeserializing) return;
            assembly? a = p.assembly(loc);
            if (a == null) return;
            p.SetQuan(a.quan * value, loc);
        }
    }
}
