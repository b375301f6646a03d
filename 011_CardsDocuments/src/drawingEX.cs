/*
 * Extension methods that find, attach and copy drawings, their job extra, assemblies and parts.
 * Queries go through RefreshQuery with a locator and filter children by the parent's id. Attaching
 * sets the parent id and pushes the job id down from drawing to assemblies to parts. CopyTo copies
 * a drawing onto a job, then copies each assembly onto that copy.
 */
using Calteto.Repository;
using System;
using System.Collections.Generic;

namespace Cards.Documents;
public static class drawingEX
{
    public static DocumentSet<assembly> Assemblies(
        this drawing dwg,
        ILocator loc)
    {
       return  dwg.RefreshQuery<assembly>(
            b => b.drawingId,
            a => a.drawingId == dwg.Id, loc);
    }

    public static DocumentSet<drawing> Drawings(this IJobExtra ex,
    ILocator loc)
    {
        return ex.RefreshQuery<drawing>(
            b => b.extraId,
            a => a.extraId == ex.Id, loc);
    }
    public static IReadOnlyList<T> Readonly<T>(this DocumentSet<T> ds) where T : class
    {
        // The passed set is disposed once its read-only view is taken.
        using (var coll = ds)
            return coll.AsReadOnly();
    }
    public static void AddDrawing(this IJobExtra ex, drawing dwg, ILocator loc)
    {
        dwg.extraId = ex.Id;
        dwg.jobId = ex.jobId;
        // Assemblies are found by this drawing's id, so they pick up the job id just copied from
        // the extra.
        using (var assc = dwg.Assemblies(loc))
        foreach (var asm in assc)
        {
            asm.jobId = dwg.jobId;
            using (var parts = asm.Parts(loc))
            foreach (var p in parts)
            {
                p.jobId = dwg.jobId;
            }
        }
    }
    public static jobExtra Price(this drawing dwg, ILocator loc)
    {
        return loc.GetDocument<jobExtra>(dwg.extraId);
    }
    public static IEnumerable<jobExtra> Prices(this IEnumerable<drawing> dwgs, ILocator loc)
    {
        // Looks up the jobExtra for each drawing through its extraId.
        return dwgs.SelectNN(d => d.Price(loc));
        
    }
    public static void AddAssembly(this drawing dwg, assembly asm, ILocator loc)
    {
        // Parts are not re-parented here, only given the drawing's job id.
        asm.drawingId = dwg.Id;
        asm.jobId = dwg.jobId;
        using (var parts = asm.Parts(loc))
        foreach (var p in parts)
            p.jobId = dwg.jobId;
    }
    public static drawing Copy(this drawing dwg)
    {
        var ans = dwg.CloneNew<drawing>();
        ans.ClearSuperseded();
        // For example, number "D-12" becomes "D-12 Copy".
        ans.number = dwg.number + " Copy";
        ans.date  = DateTime.Today;
        
        return ans;
    }
   public static (drawing, IEnumerable<assembly>, IEnumerable<part>) CopyTo(this drawing d, job j, ILocator loc)
   {
        drawing dwg = d.Copy();
        // The copy needs its own id before its assemblies are copied onto it.
        dwg.SetNewId();
        dwg.jobId = j.Id;
        var dwgAssm = d.Assemblies(loc);
        List<assembly> asss = new List<assembly>();
        List<part> parts = new List<part>();
        foreach (var asm in dwgAssm)
        {
            // Each copied assembly comes back with its copied parts, which are gathered into one
            // flat list.
            var a = asm.CopyTo(dwg, loc);
            asss.Add(a.Item1);
            parts.AddRange(a.Item2);
        }
        return new(dwg, asss, parts );
   }
}
