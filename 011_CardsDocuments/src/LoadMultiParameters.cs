/*
 * Carries several document ids, a company id and an optional timestamp.
 */
namespace Cards.Documents;

public class LoadMultiParameters
{
    public string[] DocIds { get; set; }
    public string CompanyId { get; set; }
    public DateTime? TimeStamp { get; set; }
}
