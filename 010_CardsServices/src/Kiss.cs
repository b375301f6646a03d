/*
 * Reads lines of a KISS file into typed records and turns those records into drawing, assembly and
 * part documents. Each record class is tagged with the line identifier it handles, and each of its
 * properties is numbered by field position. GetChild picks the record class for a line's
 * identifier and field count, and Fill copies the split fields into the matching properties,
 * converting text to numbers or flags. KissEX then maps filled records onto repository documents.
 * A detail line first finds or creates its drawing and assembly from the assembly mark, and only
 * then is a part created and linked. Assembly and drawing records can either be transformed into
 * new documents or used to update existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Cards.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

/// <summary>
/// Base for the record types GetChild can return. The field at position 0, the line identifier, is
/// copied into lineID.
/// </summary>
public abstract class kissObject
{
    [kissLine(0)] public string? lineID { get; set; }

    /// <summary>
    /// Texts that Fill treats as false for bool fields. The match is exact, so any other text,
    /// including an empty one, is read as true.
    /// </summary>
    static List<string> falseTexts = new() { "F", "False", "false", "FALSE", "0" };

    /// <summary>
    /// Scans the assembly that defines kissObject for kissObject itself and every type derived from
    /// it. A type outside that hierarchy, such as kissIdentification, is never found, even if it
    /// carries a kissAttribute.
    /// </summary>
    public static Type[] GetChildrenTypes() =>
        typeof(kissObject)
            .Assembly
            .GetTypes()
            .Where(assemblyType => typeof(kissObject).IsAssignableFrom(assemblyType))
            .ToArray();

    /// <summary>
    /// Resolves a line identifier and field count to a record type. kissABM and kissAddress both
    /// carry the identifier "A", so they are told apart here before any attribute lookup: an "A"
    /// line with exactly 2 fields is an ABM code, and any other "A" line is an address.
    /// </summary>
    public static Type? GetChild(string id, int length)
    {
        if (id == "A" && length == 2) return typeof(kissABM);
        if (id == "A") return typeof(kissAddress);
        // Attributes are read without inheritance, so each record class needs its own
        // kissAttribute. The first type whose identifier matches exactly wins, and null is
        // returned when none does.
        return GetChildrenTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(kissAttribute), false), (t, a) => (t, a))
            .Select(a => (a, ka: a.a as kissAttribute))
            .Where(a => a.ka?.Identification == id)
            .Select(a => a.a.t)
            .FirstOrDefault();
    }

    /// <summary>
    /// Copies split fields into properties by position: item i goes to the property whose kissLine
    /// index is i, so item 0 fills lineID. Items with no matching property are skipped. Properties
    /// of any type other than string, double, int and bool are never set.
    /// </summary>
    public void Fill(string[] lineItems)
    {
        IEnumerable<Property> properties = this.Properties();

        for (int i = 0; i < lineItems.Length; i++)
        {
            String lineItem = lineItems[i];
            Property? property = properties
                .SelectMany(p => p.CustomAttributes, (p, a) => (p, a))
                .Where(a => a.a is kissLineAttribute)
                .Select(a => (a, a.a as kissLineAttribute))
                .Where(a => a.Item2.Index == i)
                .Select(a => a.a.p)
                .FirstOrDefault();
            if (property is not null)
            {
                Type? propType = property.PropertyType;
                if (propType == typeof(string))
                {
                    property.Set(lineItem);
                }
                else if (propType == typeof(double))
                {
                    // A value that fails to parse leaves the property unchanged, usually at its
                    // type default. Parsing uses the current culture's number format.
                    if (double.TryParse(lineItem, out double vd))
                    {
                        property.Set(vd);
                    }
                }
                else if (propType == typeof(int))
                {
                    if (int.TryParse(lineItem, out int vd))
                    {
                        property.Set(vd);
                    }
                }
                else if (propType == typeof(bool))
                {
                    // For example, "0" or "False" gives false, while "N" or "f" gives true.
                    property.Set(!falseTexts.Contains(lineItem));
                }
            }
        }
    }
}

/// <summary>
/// This class does not derive from kissObject, so GetChild never returns it and it has no Fill.
/// </summary>
[kissAttribute("KISS")]
public class kissIdentification
{
    [kissLine(1)] public double version { get; set; }
    [kissLine(2)] public string generatingSoftware { get; set; }
}

[kissAttribute("H")]
public class kissHeader : kissObject
{
    [kissLine(1)] public string job { get; set; }
    [kissLine(2)] public string jobName { get; set; }
    [kissLine(3)] public string customerName { get; set; }
    [kissLine(4)] public string createdDate { get; set; }
    [kissLine(5)] public string createdTime { get; set; }
    [kissLine(6)] public bool metric { get; set; }
    [kissLine(7)] public string fileType { get; set; }
}

/// <summary>
/// Shares the identifier "A" with kissABM. GetChild sends every "A" line that does not have exactly
/// 2 fields here.
/// </summary>
[kissAttribute("A")]
public class kissAddress : kissObject
{
    [kissLine(1)] public string description { get; set; }
    [kissLine(2)] public string name { get; set; }
    [kissLine(3)] public string mailingAddress { get; set; }
    [kissLine(4)] public string mailingCity { get; set; }
    [kissLine(5)] public string mailingState { get; set; }
    [kissLine(6)] public string mailingCountry { get; set; }
    [kissLine(7)] public string mailingPostalCode { get; set; }
    [kissLine(8)] public string shippingAddress { get; set; }
    [kissLine(9)] public string shippingCity { get; set; }
    [kissLine(10)] public string shippingState { get; set; }
    [kissLine(11)] public string shippingCountry { get; set; }
    [kissLine(12)] public string shippingPostalCode { get; set; }
    [kissLine(13)] public string phoneNumber { get; set; }
    [kissLine(14)] public string faxNumber { get; set; }
    [kissLine(15)] public string pagerNumber { get; set; }
    [kissLine(16)] public string email { get; set; }
    [kissLine(17)] public string contact { get; set; }
}

/// <summary>
/// One detail line describes one part of an assembly and is consumed by FindOrMakeAssembly and
/// Transform. quantity is the line's total count, which Update divides by the assembly's count.
/// </summary>
[kissAttribute("D")]
public class kissDetail : kissObject
{
    [kissLine(1)] public string drawingNo { get; set; }
    [kissLine(2)] public string drawingRev { get; set; }
    [kissLine(3)] public string assemblyMark { get; set; }
    [kissLine(4)] public string partMark { get; set; }
    [kissLine(5)] public int quantity { get; set; }
    [kissLine(6)] public string type { get; set; }
    [kissLine(7)] public string size { get; set; }
    [kissLine(8)] public string grade { get; set; }
    /// <summary>
    /// Length in millimetres. Length() converts it to inches before building the stored part
    /// length.
    /// </summary>
    [kissLine(9)] public double lengthMM { get; set; }
    [kissLine(10)] public string finish { get; set; }
    [kissLine(11)] public string? notes { get; set; }

    [kissLine(12)] public string name { get; set; }
    [kissLine(13)] public string category { get; set; }
    [kissLine(14)] public double weight { get; set; }
    [kissLine(15)] public double netWeight { get; set; }
    [kissLine(16)] public double netArea { get; set; }
}

[kissAttribute("W")]
public class kissDrawing : kissObject
{
    [kissLine(1)]
    public string drawingNo
    {
        get;
        set;
    }

    [kissLine(2)]
    public string drawingRev
    {
        get;
        set;
    }

    [kissLine(3)]
    public string title
    {
        get;
        set;
    }

    [kissLine(4)]
    public string date
    {
        get;
        set;
    }

    [kissLine(5)]
    public string drawnBy
    {
        get;
        set;
    }
}

/// <summary>
/// Through Update, quantity and name replace the assembly's count and name directly.
/// </summary>
[kissAttribute("M")]
public class kissAssembly : kissObject
{
    [kissLine(1)]
    public string mark
    {
        get;
        set;
    }

    [kissLine(2)]
    public int quantity
    {
        get;
        set;
    }

    [kissLine(3)]
    public string name
    {
        get;
        set;
    }

    [kissLine(4)]
    public string? type
    {
        get;
        set;
    }

    [kissLine(5)]
    public string? description
    {
        get;
        set;
    }

    [kissLine(6)]
    public string? category
    {
        get;
        set;
    }

    [kissLine(7)]
    public double weight
    {
        get;
        set;
    }

    [kissLine(8)]
    public double netWeight
    {
        get;
        set;
    }

    [kissLine(9)]
    public double grossLength
    {
        get;
        set;
    }

    [kissLine(10)]
    public double grossDepth
    {
        get;
        set;
    }

    [kissLine(11)]
    public double grossWidth
    {
        get;
        set;
    }
}

[kissAttribute("L")]
public class kissLabor : kissObject
{
    [kissLine(1)] public string? type { get; set; }
    [kissLine(2)] public int quantity { get; set; }
    [kissLine(3)] public double size1 { get; set; }
    [kissLine(4)] public double size2 { get; set; }
    [kissLine(5)] public string? notes { get; set; }
}

[kissAttribute("S")]
public class kissSequence : kissObject
{
    [kissLine(1)] public string sequence { get; set; }

    [kissLine(2)] public int quantity { get; set; }
    [kissLine(3)] public string lotName { get; set; }
}

/// <summary>
/// GetChild chooses this only for "A" lines with exactly 2 fields: the identifier plus abmCode.
/// </summary>
[kissAttribute("A")]
public class kissABM : kissObject
{
    [kissLine(1)] public string abmCode { get; set; }
}

[kissAttribute("C")]
public class kissCNC : kissObject
{
    [kissLine(1)] public string cncData { get; set; }
}

[kissAttribute("*")]
public class kissComment : kissObject
{
    [kissLine(1)] public string comment { get; set; }
}

/// <summary>
/// Identification is compared exactly with the id passed to GetChild.
/// </summary>
public class kissAttribute : Attribute
{
    public kissAttribute(string ID)
    {
        Identification = ID;
    }

    public string Identification
    {
        get;
        set;
    }
}


/// <summary>
/// Index is the zero-based field position that Fill maps to the property.
/// </summary>
public class kissLineAttribute : Attribute
{
    public kissLineAttribute(int index)
    {
        Index = index;
    }

    public int Index
    {
        get;
        set;
    }
}

/// <summary>
/// Helpers that map KISS records onto repository documents. Lookups trim both sides before
/// comparing marks and drawing numbers, so stored values with extra spaces still match.
/// </summary>
public static class KissEX
{
    /// <summary>
    /// Creates and stores the part before filling it, so a new definition is stored beside it. Type,
    /// size, grade and length live on the definition, so the one for the mark is linked before
    /// Update sets them.
    /// </summary>
    public static part Transform(this kissDetail d, assembly asm, IRepository rep, ILocator loc)
    {
        part part = new part();
        part.SetNewId();
        part.assemblyId = asm.Id;
        part.jobId = asm.jobId;
        rep.StoreNew(part);
        part.mark = d.partMark;
        part.def = part.ConjurePartDef(loc);
        d.Update(part, asm);
        return part;
    }

    internal static assembly? FindAssembly(this IRepository rep, string mark, string dwgId) =>
        rep.Query<assembly>(asm => asm.mark.Trim() == mark.Trim() && asm.drawingId == dwgId).FirstOrDefault();

    /// <summary>
    /// Returns null for a null mark. Unmarked parts are found by FindPartByKey instead.
    /// </summary>
    internal static part? FindPart(this IRepository rep, string? mark, string asmId) =>
        mark is null ? null : rep.Query<part>(p => p.mark.Trim() == mark.Trim() && p.assemblyId == asmId).FirstOrDefault();

    /// <summary>
    /// Finds an unmarked part of the assembly by its material key. A key whose three parts are all
    /// null returns null rather than matching anything, while a null key still runs the query.
    /// </summary>
    internal static part? FindPartByKey(this IRepository rep, materialFullKey key, string asmId)
    {
        if (key is not null)
        {
            var (n, c, m) = key;
            if (n is null && c is null && m is null) { return null; }
        }
        return rep.Query<part>(p => p.mark is null && p.assemblyId == asmId && p.FullKey() == key).FirstOrDefault();
    }

    internal static drawing? FindDrawing(this IRepository rep, string number, string extraId) => rep.Query<drawing>(dwg => dwg.number.Trim() == number.Trim() && dwg.extraId == extraId).FirstOrDefault();

    /// <summary>
    /// Builds a drawing number from the characters of an assembly mark that IsNumeric accepts, kept
    /// in order. A '#' anywhere returns null, even after some characters were collected. A mark
    /// with no accepted characters gives an empty string rather than null.
    /// </summary>
    static string? GetDrawingNumberForAssembly(string mark)
    {
        StringBuilder dwgNo = new StringBuilder();
        foreach (char c in mark)
        {
            if (c.IsNumeric())
            {
                dwgNo.Append(c);
            }
            if (c is '#')
            {
                return null;
            }
        }
        return dwgNo.ToString();
    }

    /// <summary>
    /// Resolves a detail line to its assembly, creating the drawing and the assembly the first time
    /// they are seen. Returns null when the mark yields no drawing number, so callers must handle
    /// detail lines that attach to no assembly.
    /// </summary>
    internal static assembly? FindOrMakeAssembly(this IRepository rep, kissDetail k, jobExtra ex)
    {
        string mark = k.assemblyMark;
        string? dwgNo = GetDrawingNumberForAssembly(mark);
        if (dwgNo is null) { return null; }
        var drawing = rep.FindOrMakeDrawing(dwgNo, ex);
        if (drawing is null) { return null; }
        assembly? found = rep.FindAssembly(mark, drawing.Id);

        if (found is null)
        {
            found = new assembly();
            found.SetNewId();
            found.jobId = ex.jobId;
            found.drawingId = drawing.Id;
            found.mark = mark;
            // Name comes from the first detail line seen for this mark; later lines for the same
            // assembly do not change it. Only the main member's line (part mark equal to the
            // assembly mark) counts assemblies; any other line, or a missing count, makes one.
            found.quan = k.partMark == k.assemblyMark && k.quantity > 0 ? k.quantity : 1;
            found.name = k.name;
            rep.StoreNew(found);
        }
        return found;
    }

    /// <summary>
    /// Drawings are keyed by number within one jobExtra. A newly created drawing is dated with the
    /// current local time until a drawing record updates it.
    /// </summary>
    static drawing? FindOrMakeDrawing(this IRepository rep, string dwgNo, jobExtra ex)
    {
        drawing? found = rep.FindDrawing(dwgNo, ex.Id);
        if (found is null)
        {
            found = new drawing();
            found.SetNewId();
            found.jobId = ex.jobId;
            found.extraId = ex.Id;
            found.number = dwgNo;
            found.date = DateTime.Now;
            rep.StoreNew(found);
        }
        return found;
    }

    /// <summary>
    /// Unlike the detail Transform, this looks nothing up: every call creates and stores a new
    /// assembly.
    /// </summary>
    public static assembly Transform(this kissAssembly k, drawing dwg, IRepository rep)
    {
        assembly assembly = new assembly();
        assembly.SetNewId();
        assembly.drawingId = dwg.Id;
        assembly.jobId = dwg.jobId;
        rep.StoreNew(assembly);
        assembly.mark = k.mark;
        k.Update(assembly);

        return assembly;
    }
    public static void Update(this kissDetail d, part p, assembly asm)
    {
        p.mark = d.partMark;
        // Quantity per assembly: a detail line with quantity 8 under an assembly whose quan is 4
        // gives quanPer 2. asm.quan is at least 1 when the assembly was created by
        // FindOrMakeAssembly.
        p.quanPer = d.quantity / asm.quan;
        p.type = d.type;
        p.size = d.size;
        p.grade = d.grade;
        p.length = d.Length();
        p.notes = d.notes;
        p.finish = d.finish;
    }

    public static void Update(this kissAssembly k, assembly asm)
    {
        asm.quan = k.quantity;
        asm.name = k.name;
    }

    public static void Update(this kissDrawing k, drawing dwg)
    {
        dwg.drawnBy = k.drawnBy;
        dwg.date = k.Date();
        dwg.revision = k.drawingRev;
    }

    /// <summary>
    /// Here the fields are filled before StoreNew, whereas the other Transform methods store first
    /// and fill afterwards.
    /// </summary>
    public static drawing Transform(this kissDrawing k, IRepository rep, jobExtra ex)
    {
        drawing drawing = new drawing();
        drawing.SetNewId();
        drawing.extraId = ex.Id;
        drawing.jobId = ex.jobId;
        drawing.number = k.drawingNo;
        k.Update(drawing);
        rep.StoreNew(drawing);
        return drawing;
    }

    /// <summary>
    /// There are 25.4 mm per inch, so 254 mm gives 10 inches.
    /// </summary>
    public static double ToInches(double mm) => mm / 25.4;

    /// <summary>
    /// Builds a Length from inches and returns its value. A missing value becomes 0.
    /// </summary>
    public static int Length(this kissDetail d) => Calteto.Tools.Length.FromInches(ToInches(d.lengthMM)).Value.GetValueOrDefault();

    /// <summary>
    /// A date string that does not parse gives the current local time instead of failing.
    /// </summary>
    public static DateTime Date(this kissDrawing d) => DateTime.TryParse(d.date, out DateTime date) ? date : DateTime.Now;
}
