/*
 * Holds a report's name, group, classification and optional data type as a repository document.
 */
using Calteto.Repository;

namespace Cards.Documents;

public class DxReportInfo : TDocument
{
    public string Name { get; set; }

    public string Group { get; set; }

    public string Classification { get; set; }
    
    public ReportDataType? DataType { get; set; }
}
