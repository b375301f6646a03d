/*
 * Note categories, each with a Display name. Underlying values follow declaration order from
 * BILLING = 0 to REQUIREMENT = 7, so inserting a member shifts every later value.
 */
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents
{
    public enum NoteType
    {
        [Display(Name = "Billing")]
        BILLING,
        [Display(Name = "Status")]
        STATUS,
        [Display(Name = "Fabrication")]
        FABRICATION,
        [Display(Name = "Installation")]
        INSTALLATION,
        [Display(Name = "Meeting")]
        MEETING,
        [Display(Name = "Misc")]
        MISC,
        [Display(Name = "Competition")]
        COMPETITION,
        [Display(Name = "Requirement")]
        REQUIREMENT
    }
}
