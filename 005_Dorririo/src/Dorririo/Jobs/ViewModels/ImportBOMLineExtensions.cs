namespace DorriRio.Jobs.ViewModels;

using Dorririo.AI;
using Cards.Documents;
using System.Collections.Generic;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.Documents;
using System.Linq;
using System;
using System.Text.RegularExpressions;

public static class ImportBOMLineExtensions
{
  /// <summary>
  /// Matched as substrings of the upper-cased description, anywhere in the text, except the
  /// two-letter ones, which match only as whole words ("EMBED PLATE" holds no "MB"). For example,
  /// "hex nut 3/4" counts as a bolt.
  /// </summary>
  static string[] boltstrings = ["BOLT", "MB", "FW", "NUT", "KB", "ANCHOR", "WSHR", "WASHER"];

  public static bool IsEmpty(this BomLine line) => line.Mark.IsEmpty() && line.Description.IsEmpty() && line.Length.IsEmpty();
  /// <summary>
  /// An assembly has a mark and description but no length. Bolt lines are excluded, so they stay
  /// parts even without a length.
  /// </summary>
  public static bool IsAssembly(this BomLine line) => line.Mark.NotEmpty() && line.Description.NotEmpty() && line.Length.IsEmpty() && !IsBolt(line);

  public static bool IsBolt(this BomLine line)
  {
    {
      var x = line.Description;
      if(x is not null && x.NotEmpty())
        foreach(var bolt in boltstrings)
        {
          if(bolt.Length > 2 ? x.ToUpper().Contains(bolt) : Regex.IsMatch(x.ToUpper(), $@"\b{bolt}\b"))
            return true;
        }
    }
    return false;
  }
  public static void PostLines(this IEnumerable<BomLine> lines, drawing dwg, IRepository rep)
  {
    foreach(var line in lines.DivideAssemblies())
    {
    }

  }
  /// <summary>
  /// Groups lines under the most recent assembly and returns only the top-level lines. A blank line
  /// closes the group.
  /// </summary>
  public static IEnumerable<BomLine> DivideAssemblies(this IEnumerable<BomLine> lines)
  {
    List<BomLine> result = [];
    BomLine? asm = null;
    // With no open assembly, a part becomes a top-level entry and the parent of the parts that
    // follow. For example, [A1, p1, blank, p2, p3] gives A1{p1} and p2{p3}.
    void AddChild(BomLine l)
    {
      if(asm != null)
      {
        asm.Children ??= [];
        asm.Children = asm.Children.Append(l);
      }
      else
        AddAssembly(l);
    }

    void AddAssembly(BomLine l)
    {
      result.Add(l);
      asm = l;
    }

    foreach(BomLine ctx in lines)
    {
      //Get rid of empty lines don't send blank lines to item
      if(ctx.IsEmpty())
      {
        asm = null; //each Assembly Stands On Its Own
        continue;
      }
      if(ctx.IsAssembly())
      {
        AddAssembly(ctx);
        continue;//next line
      }

      //Anything else is an part they can all be added to the current assembly
      AddChild(ctx);
    }

    return result;
  }
}
