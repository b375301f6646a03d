/*
 * Describes one permission claim: its type, parent claim type, allowed values or any value, and
 * display text such as watermark and help.
 */
namespace Cards.Documents
{
    public class UserPermision
    {
        public string? Name { get; set; }
        public string? ParentClaimType { get; set; }
        public string? ClaimType { get; set; }

        public IEnumerable<string>? PossibleClaimValues { get; set; }
        public bool AllowAnyValue { get; set; }

        public string? Watermark { get; set; }

        public bool SubRole { get; set; }
        public string? Help { get; set; }
    }
}
