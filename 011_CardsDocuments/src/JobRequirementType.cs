/*
 * Category of a job requirement, with Display names. The attached converter writes members to JSON
 * as their names, such as "Labor", rather than as numbers, so renaming a member changes the stored
 * text.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Cards.Documents
{
    [JsonConverter(typeof(JsonStringEnumConverter<JobRequirementType>))]
    public enum JobRequirementType
    {
        [Display(Name = "Material")] Material,
        [Display(Name = "Labor")] Labor,
        [Display(Name = "Insurance")] Insurance,
        [Display(Name = "Deadline")] Deadline,
        [Display(Name = "Billing")] Billing,
        [Display(Name = "Misc")] Misc,
        [Display(Name = "Other")] Other
    }
}
