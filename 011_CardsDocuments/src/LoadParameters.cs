/*
 * Carries one document id, a company id, an optional timestamp and type filters.
 */
namespace Cards.Documents;
public class LoadParameters
{
    public string DocId { get; set; }
    public string CompanyId { get; set; }
    public DateTime? TimeStamp { get; set; }
    public List<string> TypeFilter { get; set; }
}
