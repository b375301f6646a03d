/*
 * Describes an employee for clocking, with its job codes and an optional template employee, and
 * the extension methods that pick codes from it. MergeTemplates indexes the templates by Id. It
 * then calls UpdateCodes on each employee, which replaces Codes with the GetCodes merge. GetCodes
 * adds the template's own merged codes to the employee's codes. ClockableJobCodes,
 * HasMultipleClockableCodes and the default-code lookups read the resulting Codes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class ClockEmployee
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string TemplateId { get; set; }
        public IEnumerable<ClockJobCode> Codes { get; set; } = new List<ClockJobCode>();
    }

    public class ClockJobCode
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public bool? IsClockable { get; set; }
        public bool? IsJobRequired { get; set; }
        public bool IsDefault { get; set; } = false;
        public bool FromTemplate { get; set; }    

    }
    public static class EmployeeModelEx
    {
        /// <summary>
        /// IsClockable is nullable, so codes with null are treated as not clockable, the same as
        /// false.
        /// </summary>
        public static IEnumerable<ClockJobCode> ClockableJobCodes(this ClockEmployee emp) =>
    emp.Codes.Where(jc => jc.IsClockable == true);

        public static bool HasMultipleClockableCodes(this ClockEmployee emp) =>
            emp.ClockableJobCodes().Count() > 1;

        /// <summary>
        /// Null-tolerant on both the employee and Codes. It falls back to the first code when none
        /// is marked default, and returns null when there are no codes.
        /// </summary>
        public static ClockJobCode DefaultJobCodes(this ClockEmployee emp) => emp?.Codes?.FirstOrDefault(c => c.IsDefault) ?? emp?.Codes?.FirstOrDefault();

        public static ClockJobCode GetCode(this ClockEmployee emp, string code) => emp.Codes.FirstOrDefault(c => c.Code == code);
        /// <summary>
        /// Same choice as DefaultJobCodes but without the null checks on emp or Codes.
        /// </summary>
        public static ClockJobCode GetDefaultCode(this ClockEmployee emp) => emp.Codes.FirstOrDefault(c => c.IsDefault) ?? emp.Codes.FirstOrDefault();

        public static void UpdateCodes(this ClockEmployee emp, Dictionary<string, ClockEmployee> templates) {
            emp.Codes = emp.GetCodes(templates);
        }
        /// <summary>
        /// Codes are keyed by Code, so ToDictionary throws if the employee has two codes with the
        /// same Code. The employee's own codes always win over template codes with the same Code.
        /// Templates are merged recursively through each template's TemplateId. Only one default
        /// survives: for example, template codes B(default) and C(default) on an employee with no
        /// default give B kept as default and C's IsDefault set to false. That false is written on
        /// the template's code object itself.
        /// </summary>
        public static IEnumerable<ClockJobCode> GetCodes(this ClockEmployee emp, Dictionary<string, ClockEmployee> templates)
        {
            var codes = emp.Codes.ToDictionary(c => c.Code);
            bool hasDefault = codes.Values.Any(c => c.IsDefault);

            // Safe merge of template codes

            var template = templates.SafeGet(emp.TemplateId);
            if (template != null)
            {
                foreach (var code in template.GetCodes(templates))
                {
                    if (!codes.ContainsKey(code.Code))
                    {
                        if (hasDefault)
                        {
                            code.IsDefault = false;
                        }
                        else
                        {
                            hasDefault = code.IsDefault;
                        }
                        codes.SafeAdd(code.Code, code);
                    }
                }
            }
            return codes.Values;
        }
        public static IEnumerable<ClockEmployee> MergeTemplates(this IEnumerable<ClockEmployee> emps, IEnumerable<ClockEmployee> templates)
        {
            var tempsDict = templates.ToSafeDictionary(t => t.Id);
            foreach (var emp in emps)
                emp.UpdateCodes(tempsDict);
            // Returns the same employees it received, now carrying merged Codes.
            return emps;

        }
    }
}
