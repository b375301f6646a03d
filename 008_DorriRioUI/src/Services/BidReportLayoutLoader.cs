/*
 * Looks up a stored report by name through the report service, then copies its content into a new
 * in-memory stream. It returns null when the name is empty, when no matching record with an id is
 * found, or when loading yields no stream.
 */
using Cards.Documents;
using Cards.Reports.Core;
using Cards.Services;
using Calteto.Tools;

namespace Dorririo.UI.Services;

public class BidReportLayoutLoader
{
    private readonly DxReportService _reportService;

    public BidReportLayoutLoader(DxReportService reportService) => _reportService = reportService;

    public async Task<MemoryStream> LoadLayoutAsync(string reportName, CancellationToken cancellationToken = default)
    {
        if (reportName.IsEmpty())
            return null;

        // Only the first record returned is used if several reports share the name.
        var info = (await _reportService.Query()
                .Add(r => r.Name == reportName)
                .Execute<DxReportInfo>())
            .FirstOrDefault();

        if (info?.Id is null || info.Id.IsEmpty())
            return null;

        await using var remote = await _reportService.LoadReport(info.Id);
        if (remote is null)
            return null;

        var buffer = new MemoryStream();
        await remote.CopyToAsync(buffer, cancellationToken);
        // Rewinds the copy so callers read from the first byte; left at the end, a reader would
        // get nothing.
        buffer.Position = 0;
        return buffer;
    }

}
