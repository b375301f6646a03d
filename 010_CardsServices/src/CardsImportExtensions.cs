/*
 * Turns imported drawing, assembly and part records (CDrawing, CAssembly, CPart) into stored
 * documents. Each Transform creates a document with a new id, links it to its parent's id and job
 * id, and stores it through the repository. It then calls the matching Update to copy the
 * remaining fields. Update on its own refreshes an existing document. Calls go top-down, because
 * each Transform needs the parent document returned by the level above.
 */
using Cards.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public static class CardsImportExtensions
{
    public static void Update(this CDrawing k, drawing dwg)
    {
        dwg.drawnBy = k.drawnBy;
        dwg.date = k.date;
        dwg.revision = k.revision;
    }

    public static drawing Transform(this CDrawing k, IRepository rep, jobExtra ex)
    {
        drawing dwg = new();
        dwg.SetNewId();
        dwg.extraId = ex.Id;
        dwg.jobId = ex.jobId;
        dwg.number = k.number;
        k.Update(dwg);
        // The drawing is stored after its number and Update's fields are set, while the assembly
        // and part versions store first and set fields afterwards.
        rep.StoreNew(dwg);
        return dwg;
    }

    public static assembly Transform(this CAssembly k, drawing dwg, IRepository rep)
    {
        var asm = new assembly();
        asm.SetNewId();
        asm.drawingId = dwg.Id;
        asm.jobId = dwg.jobId;
        rep.StoreNew(asm);
        asm.mark = k.mark;
        k.Update(asm);
        return asm;
    }

    public static void Update(this CAssembly k, assembly asm)
    {
        asm.quan = k.quan;
        asm.name = k.name;
    }

    public static part Transform(
        this CPart d,
        assembly asm,
        IRepository rep,
        ILocator loc,
        ProfileConverter con)
    {
        part p = new();
        p.SetNewId();
        p.assemblyId = asm.Id;
        p.jobId = asm.jobId;
        // Stored first, so a new definition is stored beside it. Type, size, grade and length
        // live on the definition, so the one for the mark is linked before Update sets them.
        rep.StoreNew(p);
        p.mark = d.mark;
        p.def = p.ConjurePartDef(loc);
        d.Update(p, asm, con);
        return p;
    }

    public static void Update(this CPart d, part p, assembly asm, ProfileConverter con)
    {
        p.mark = d.mark;
        // quanPer is the part quantity per assembly: 12 parts on an assembly of quantity 3 gives
        // 4.
        p.quanPer = d.quan / asm.quan;

        // GuessSize splits the profile into a type alias and the size text after it, for example
        // ("W", "12x26") from "W12x26" when W is a known alias.
        var (type, size) = con.GuessSize(d.profile);
        p.type = type;
        p.size = size;

        p.grade = d.grade;
        // When the length text does not parse, the part keeps its previous length.
        if (Length.TryParse(d.length, out var len))
        {
            p.length = len.Value.Value;
        }

        p.notes = d.notes;
        p.finish = d.finish;
    }
}
