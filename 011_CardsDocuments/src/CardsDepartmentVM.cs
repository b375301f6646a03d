/*
 * A department view that fetches its glue set on first access and reuses it afterwards.
 */
using Calteto.Repository;

namespace Cards.Documents
{
   public class CardsDepartmentVM: CardsDepartment
   {
      DocumentSet<Glue>? _glue;

      public DocumentSet<Glue> Glue
      {
         get => _glue ??= DocumentGlueEX.GetGlue(this);
      }
   }
}
