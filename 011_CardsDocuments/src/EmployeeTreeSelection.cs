/*
 * Lazily turns a selection of mixed items into employee documents: employees pass through
 * unchanged and employeeVM wrappers yield their doc.
 */
using System.Collections.Generic;

namespace Cards.Documents
{
   /// <summary>
   /// Normalizes tree selection items into employees.
   /// </summary>
   public static class EmployeeTreeSelection
   {
      public static IEnumerable<employee> Resolve(IEnumerable<object> items)
      {
         // Items of any other type are skipped, so the output can be shorter than the input.
         foreach (object item in items)
         {
            if (item is employee employee)
            {
               yield return employee;
            }
            else if (item is employeeVM wrapper)
            {
               yield return wrapper.doc;
            }
         }
      }
   }
}
