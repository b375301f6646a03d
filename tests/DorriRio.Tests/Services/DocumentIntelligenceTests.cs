/*
 * Tests how Ai reads Azure Document Intelligence results: bill-of-material rows from tables, and
 * drawing number fields from a custom model. FakeClient replaces the service client, records the
 * model id it was asked for, and returns a finished operation holding a prepared AnalyzeResult, so
 * no request leaves the test. Tables are built with the model factory, with a title row above the
 * header row. The tests pin how headers map to fields, and when a Length header spanning two
 * columns is read as feet plus inches.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Dorririo.AI;

namespace DorriRio.Tests.Services;

public class DocumentIntelligenceTests
{
    /// <summary>
    /// Builds a content cell with a row span of 1 and a column span of span; the remaining
    /// arguments are null.
    /// </summary>
    static DocumentTableCell Cell(int row, int col, string text, int span = 1) =>
        DocumentAnalysisModelFactory.DocumentTableCell(DocumentTableCellKind.Content, row, col, 1, span, text, null, null);

    [Fact]
    public async Task Bill_of_material_rows_are_read_by_their_headers()
    {
        // Four rows by six columns: a title row spanning all six, a header row where Length covers
        // columns 3 and 4, then two data rows.
        var bom = DocumentAnalysisModelFactory.DocumentTable(4, 6,
        [
            Cell(0, 0, "Bill of Material", 6),
            Cell(1, 0, "Mark"), Cell(1, 1, "Qty"), Cell(1, 2, "Description"), Cell(1, 3, "Length", 2), Cell(1, 5, "Remarks"),
            Cell(2, 0, "B1"), Cell(2, 1, "2"), Cell(2, 2, "W12x26"), Cell(2, 3, "20'"), Cell(2, 4, "6 1/2\""), Cell(2, 5, "galv"),
            Cell(3, 0, "PL1"), Cell(3, 1, "4"), Cell(3, 2, "PL1/2x6"), Cell(3, 3, "0'"), Cell(3, 4, "9\""),
        ], null, null);
        // This one-cell table is listed first and yields no rows, since it has no bill-of-material
        // header.
        var other = DocumentAnalysisModelFactory.DocumentTable(1, 1, [Cell(0, 0, "General notes")], null, null);
        var ai = new Ai(new FakeClient(DocumentAnalysisModelFactory.AnalyzeResult(tables: [other, bom])));

        // The bytes only reach the fake client, which ignores them.
        var lines = (await ai.ExtractBom([1, 2, 3])).ToList();

        Assert.Equal(2, lines.Count);
        var b1 = lines[0];
        // Length spans two columns, so 20' goes to Length, 6 1/2" goes to LengthInches, and
        // SplitLength is true.
        Assert.Equal(("B1", "2", "W12x26", "20'", "6 1/2\"", "galv", true),
            (b1.Mark, b1.Quantity, b1.Description, b1.Length, b1.LengthInches, b1.Notes, b1.SplitLength));
        // PL1 has no Remarks cell, so Notes is null, while its inch column still gives 9".
        Assert.Equal(("PL1", "9\"", null), (lines[1].Mark, lines[1].LengthInches, lines[1].Notes));
    }

    [Fact]
    public async Task A_later_table_with_a_one_column_length_is_not_read_as_feet_and_inches()
    {
        // The first table splits Length over two columns; the second has a single Length column
        // followed by Weight.
        var split = DocumentAnalysisModelFactory.DocumentTable(3, 3,
        [
            Cell(0, 0, "Bill of Material", 3), Cell(1, 0, "Mark"), Cell(1, 1, "Length", 2),
            Cell(2, 0, "B1"), Cell(2, 1, "20'"), Cell(2, 2, "6\""),
        ], null, null);
        var plain = DocumentAnalysisModelFactory.DocumentTable(3, 3,
        [
            Cell(0, 0, "Bill of Material", 3), Cell(1, 0, "Mark"), Cell(1, 1, "Length"), Cell(1, 2, "Weight"),
            Cell(2, 0, "PL1"), Cell(2, 1, "2'-3\""), Cell(2, 2, "40"),
        ], null, null);
        var ai = new Ai(new FakeClient(DocumentAnalysisModelFactory.AnalyzeResult(tables: [split, plain])));

        var pl1 = (await ai.ExtractBom([1])).Last();

        // The split from the first table must not carry into the second, so PL1 has SplitLength
        // false, no inches, and Weight 40 from the column after Length.
        Assert.Equal((false, null, "40"), (pl1.SplitLength, pl1.LengthInches, pl1.Weight));
    }

    [Fact]
    public async Task Drawing_number_fields_come_from_the_custom_model()
    {
        DocumentField Text(string s) => DocumentAnalysisModelFactory.DocumentField(DocumentFieldType.String, null, s, null, null, 1f);
        var doc = DocumentAnalysisModelFactory.AnalyzedDocument("DrawingNumbers3", null, null,
            new Dictionary<string, DocumentField> { ["number"] = Text("E101"), ["rev"] = Text("2"), ["title"] = Text("Stair 1") }, 1f);
        var client = new FakeClient(DocumentAnalysisModelFactory.AnalyzeResult(documents: [doc]));

        var info = await new Ai(client).ExtractDrawingNumber([1]);

        // The drawing number read asks for the custom model by this id.
        Assert.Equal("DrawingNumbers3", client.ModelId);
        Assert.Equal(("E101", "2", "Stair 1", null), (info.DrawingNumber, info.Revision, info.Title, info.Date));
        // Without a configured client nothing is read and nothing fails.
        Assert.Empty(await new Ai((DocumentAnalysisClient)null!).ExtractBom([1]));
    }

    sealed class FakeClient(AnalyzeResult result) : DocumentAnalysisClient
    {
        public string? ModelId { get; private set; }

        public override Task<AnalyzeDocumentOperation> AnalyzeDocumentAsync(WaitUntil waitUntil, string modelId, Stream document,
            AnalyzeDocumentOptions? options = null, CancellationToken cancellationToken = default)
        {
            ModelId = modelId;
            return Task.FromResult<AnalyzeDocumentOperation>(new Done(result));
        }
    }

    /// <summary>
    /// The operation is already complete and holds its value, so callers read the result without
    /// waiting on the service.
    /// </summary>
    sealed class Done(AnalyzeResult result) : AnalyzeDocumentOperation
    {
        public override AnalyzeResult Value => result;
        public override bool HasValue => true;
        public override bool HasCompleted => true;
    }
}
