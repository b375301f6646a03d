/*
 * Status of a job requirement, with Display names; NotApplicable is shown as N/A.
 */
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents
{
    public enum JobRequirementStatus
    {
        [Display(Name = "Open")] Open,
        [Display(Name = "Complete")] Complete,
        [Display(Name = "Waived")] Waived,
        [Display(Name = "N/A")] NotApplicable
    }
}
