/*
 * Imports drawings, assemblies and parts from a JSON file and merges them into the repository for
 * one job. Import only reads the file. Post then walks each drawing, its assemblies and their
 * parts, and finds existing records by drawing number, assembly mark, and part mark or material
 * key. It updates the records it finds and creates the rest. A profile converter is loaded at the
 * start of Post and shared by every part created or updated in that call.
 */
using System.Text.Json;
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Services;

public class CardsImporterService
{
    private ProfileConverter profileConverter;

    /// <summary>
    /// A missing file gives an empty sequence. Default serializer options are used, so JSON keys
    /// must match the property names of CDrawing and its children exactly, including case. A file
    /// holding JSON null returns null.
    /// </summary>
    public async Task<IEnumerable<CDrawing>> Import(string filename)
    {
        IEnumerable<CDrawing>? ret;

        if (File.Exists(filename))
        {
            using FileStream openStream = File.OpenRead(filename);
            ret = await JsonSerializer.DeserializeAsync<IEnumerable<CDrawing>>(openStream);
        }
        else
            ret = [];

        return ret;
    }

    public async Task Post(IEnumerable<CDrawing> objs, IRepository rep, ILocator loc, jobExtra ex)
    {
        // The converter must be loaded before the loop because every part created or updated below
        // uses it.
        profileConverter = new ProfileConverter(loc.Current.Resolve<IMTypeMSizeCache>());
        await profileConverter.LoadData();

        drawing? d = null;
        assembly? a = null;

        foreach (CDrawing cd in objs)
        {
            if (cd != null)
            {
                // Drawings are matched by number within the given job. Assemblies below are
                // matched by mark within the drawing found or created here.
                d = rep.FindDrawing(cd.number, ex.Id);

                if (d == null)
                    d = cd.Transform(rep, ex);
                else
                    cd.Update(d);

                foreach (CAssembly ca in cd.Assemblies!)
                {
                    a = rep.FindAssembly(ca.mark, d.Id);

                    if (a == null)
                        a = ca.Transform(d, rep);
                    else
                        ca.Update(a);

                    foreach (CPart cp in ca.Parts!)
                    {
                        if (cp != null)
                        {
                            part? p;

                            // A part without a mark is matched by its type, size and grade
                            // within its assembly.
                            if (cp.mark == null)
                            {
                                materialFullKey k = new(cp.type!, cp.size!, cp.grade!);
                                p = rep.FindPartByKey(k, a.Id);
                            }
                            else
                            {
                                p = rep.FindPart(cp.mark, a.Id);
                            }

                            if (p == null)
                                p = cp.Transform(a, rep, loc, profileConverter);
                            else
                            {
                                // An existing part without a def gets one from ConjurePartDef
                                // before Update runs on it.
                                p.def ??= p.ConjurePartDef(loc);
                                cp.Update(p, a, profileConverter);
                            }
                        }
                    }
                }
            }
        }
    }
}

/// <summary>
/// Import shapes whose lowercase property names are also the JSON keys. The nested collections
/// start empty, so a file that leaves them out gives no children.
/// </summary>
public class CDrawing
{
    public string? number{ get; set; }
    public string? name{ get; set; }
    public string? drawnBy{ get; set; }
    public DateTime date{ get; set; }
    public string? revision{ get; set; }
    public DrawingType Type { get; set; }
    public string? id { get; set; }

    public System.Collections.ObjectModel.ObservableCollection<CAssembly> Assemblies { get; set; } = new();


}

public class CAssembly
{
    public string? name { get; set; }
    public string? mark { get; set; }
    public int quan { get; set; }
    public string? phase{ get; set; }
    public decimal weight{ get; set; }

    public int id { get; set; } 

    public System.Collections.ObjectModel.ObservableCollection<CPart> Parts { get; set; } = new();
}

public class CPart
{
    public bool isMainPart{ get; set; }

    public string? notes{ get; set; }

    public string? mark{ get; set; }
    
    public int quan{ get; set; }
    public string? phase{ get; set; }
    public decimal weight{ get; set; }
    public string? profile{ get; set; }
    public string? type { get; set; }
    public string? size { get; set; }
    public string? grade{ get; set; }
    public string? length{ get; set; }
    public string? finish{ get; set; }
    public int id{ get; set; }
    public string? GUID { get; set; }

}
