/*
 * A department document whose name and description are stored through the base Set method; both
 * values are returned together as its search words.
 */
using Calteto.Repository;

namespace Cards.Documents
{
   public class CardsDepartment : GDocument, ISearchWords, IGlueable, IGlueTarget, IHaveId
   {
      private string? departmentName;
      private string? description;
      public string? DepartmentName
      {
         get => departmentName;
         set => Set(ref departmentName, value);
      }
      public string? Description
      {
         get => description;
         set => Set(ref description, value);
      }
      public string?[] SearchWords => [DepartmentName, Description];
   }
}
