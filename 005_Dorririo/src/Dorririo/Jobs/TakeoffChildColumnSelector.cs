/*
 * Maps each takeoff row type to the column set one level below it: IAssembly to Parts, IDrawing to
 * Assemblies, IJobExtra to Drawings, IJob to Prices.
 */
namespace DorriRio.Jobs;

using Cards.Documents;
using Calteto.UI.Tools;

public class TakeoffChildColumnSelector : ColumnCollectionSelector
{
  public EditColumnCollection Parts { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Assemblies { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Drawings { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Prices { get; set; } = EmptyColumnCollection.Empty;
  public EditColumnCollection Jobs { get; set; } = EmptyColumnCollection.Empty;
  /// <summary>
  /// Other types and null fall to the empty collection, as does any property left unset; a value
  /// implementing both IJobExtra and IJob gets Drawings.
  /// </summary>
  public override EditColumnCollection SelectColumns(object value) => value switch
    {
      IAssembly => Parts,
      IDrawing => Assemblies,
      IJobExtra   => Drawings,
      IJob        => Prices,
      _           => EmptyColumnCollection.Empty
    };
}
