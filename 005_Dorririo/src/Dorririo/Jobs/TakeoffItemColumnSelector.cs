/*
 * Chooses the grid columns for a takeoff row by its own type: part, assembly, drawing, IJobExtra
 * and job rows each get their own collection, and anything else gets the empty one.
 */
namespace DorriRio.Jobs;

using Cards.Documents;
using Calteto.UI.Tools;

public class TakeoffItemColumnSelector : ColumnCollectionSelector
{
  public EditColumnCollection Parts { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Assemblies { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Drawings { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Prices { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Jobs { get; set; } = EmptyColumnCollection.Empty;
  /// <summary>
  /// IAssemblyPart is tested before IAssembly, so a value implementing both gets Parts; null
  /// matches the discard.
  /// </summary>
  public override EditColumnCollection SelectColumns(object value) => value switch
    {
      IAssemblyPart => Parts,
      IAssembly => Assemblies,
      IDrawing => Drawings,
      IJobExtra   => Prices,
      IJob        => Jobs,
      _           => EmptyColumnCollection.Empty
    };
}
