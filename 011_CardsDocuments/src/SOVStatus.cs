/*
 * Status of an ISOV item, each with a Display name. Values follow declaration order from NEW = 0
 * through AUTO = 15, so inserting a member shifts every later value, including any value stored as
 * a number.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
namespace Cards.Documents
{
    public enum SOVStatus
    {
        [Display(Name = "New")]
        NEW,
        [Display(Name = "Bidding")]
        BIDDING,
        [Display(Name = "Detailing")]
        DETAIL,
        [Display(Name = "Approval")]
        APPROVAL,
        [Display(Name = "Back from Approval")]
        BACK,
        [Display(Name = "Material Order")]
        ORDER,
        [Display(Name = "Fabricating")]
        FABRICATE,
        [Display(Name = "Galv/Paint")]
        GALVPAINT,
        [Display(Name = "Ready to Ship")]
        READYTOSHIP,
        [Display(Name = "Installing")]
        FIELD,
        [Display(Name = "Completed")]
        COMPLETED,
        [Display(Name = "Billed")]
        BILLED,
        [Display(Name = "Retention")]
        RETENTION,
        [Display(Name = "Hold")]
        HOLD,
        [Display(Name = "Canceled")]
        CANCELED,
        [Display(Name = "Auto")]
        AUTO
    }
}
