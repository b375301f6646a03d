using Cards.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Calteto.Repository;

namespace Cards.Services
{
    public class KissImporterService
    {
        // you will need to read a line, determine the proper class for
        // the line (the name of the class is the first value on the line)
        // then AND then you will be ABLE to create the proper class and
        // have it fill the values based on the line.

        // returns null if it does not know the class
        public kissObject TransformLine(string kissline)
        {
            // Fields are split on commas with no quoting, so a value containing a comma moves
            // every later field along.
            var items = kissline.Split(',');
            if (items.Length > 0)
            {
                // The record type comes from the first field together with the field count, so a
                // known name with the wrong number of fields gives no type.
                var t = kissObject.GetChild(items[0], items.Length);
                if (t != null)
				{
                    var o = Activator.CreateInstance(t) as kissObject;
                    o?.Fill(items);
                    return o;
				}
            }
            return null;
        }

        // returns an IEnumerable of the kissObjects from the kiss lines
        public IEnumerable<kissObject> TransformLines(IEnumerable<string> lines)
        {
            // Lazy; lines of an unknown type are silently dropped.
            foreach (var l in lines)
            {
                var o = TransformLine(l);
                if (o != null)
                    yield return o;
            }
        }

        // if the filename doesn't exist, then return a EMPTY IEnumerable.
        public IEnumerable<kissObject> Import(string filename)
        {
            if (File.Exists(filename))
            {
                var lines = File.ReadLines(filename);
                // ToList reads the whole file now, so it is not held open while the caller
                // enumerates.
                return TransformLines(lines).ToList();
            }
            return Enumerable.Empty<kissObject>();
        }

        
        /// <summary>
        /// Order matters: a detail attaches to the last assembly seen, and an assembly to the last
        /// drawing seen.
        /// </summary>
        public void Post(IEnumerable<kissObject> objs, IRepository rep, ILocator loc, jobExtra ex)
        {
            // the objs would be Drawing, Assembly or Detail
            // so they would need to be added into the
            // jobextra as drawings or assemblies & parts
            drawing dwg = null;
            assembly asm = null;
            foreach (var kissobj in objs)
            {
                switch (kissobj)
                {
                    case kissDrawing d:
                        dwg = KissEX.FindDrawing(rep, d.drawingNo, ex.Id);
                        if (dwg == null) // no record in repository match the drawing
                        {
                            dwg = KissEX.Transform(d, rep, ex);
                        }
                        else
                        {
                            KissEX.Update(d, dwg);
                        }
                        break;
                    case kissAssembly a:
                        // An assembly that comes before any drawing is skipped.
                        if (dwg != null)
                        {
                            asm = KissEX.FindAssembly(rep, a.mark, dwg.Id);
                            if (asm == null) // no record in repository match the assembly
                            {
                                asm = KissEX.Transform(a, dwg, rep);
                            }
                            else
                            {
                                KissEX.Update(a, asm);
                            }
                        }
                        break;
                    case kissDetail p:
                        // A detail whose part mark equals its assembly mark, or one with no
                        // current assembly, finds or creates its assembly itself, which then
                        // becomes the current assembly for later details.
                        if ((p.partMark == p.assemblyMark) || asm == null)
                        {
                            asm = KissEX.FindOrMakeAssembly(rep, p, ex);
                            if (asm != null)
                            {
                                var newp = KissEX.FindPart(rep, p.partMark, asm.Id);
                                if (newp == null)
                                {
                                    newp = KissEX.Transform(p, asm, rep, loc);
                                    // A newly created part leaves the switch here, so Update runs
                                    // only on parts that already existed.
                                    break;
                                }
                                newp.def ??= newp.ConjurePartDef(loc);
                                KissEX.Update(p, newp, asm);
                            }
                            break;
                        }
                        if (p != null && asm != null)
                        {
                            var np = KissEX.FindPart(rep, p.partMark, asm.Id);
                            if (np == null)
                            {
                                np = KissEX.Transform(p, asm, rep, loc);
                            }
                            else
                            {
                                np.def ??= np.ConjurePartDef(loc);
                                KissEX.Update(p, np, asm);
                            }
                            break;
                        }
                        // Reached only when a detail has no assembly; this ends the whole import,
                        // and records already posted stay.
                        throw new Exception("not defined");
                }
            }
        }

    }


}
