/*
 * Wraps a Document Intelligence DocumentAnalysisClient to pull drawing title-block fields and
 * bill-of-material tables out of documents. Both extraction paths rewind the stream, run a model
 * until it finishes, then copy the result into plain classes (DrawingInfo, BomLine). If no client
 * could be built, analysis returns null, and extraction returns an empty DrawingInfo or an empty
 * sequence instead of throwing. For the bill of material, GetRows groups table cells into rows,
 * the header row gives each column's position, and each later row is mapped by column index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;

namespace Dorririo.AI
{
    public class Ai
    {
        private readonly DocumentAnalysisClient _client;

        /// <summary>
        /// If the factory cannot build a client, _client stays null, IsConfigured is false and
        /// every analysis returns null.
        /// </summary>
        public Ai()
        {
            if (DocumentIntelligenceClientFactory.TryCreate(out var client, out _))
                _client = client;
        }

        public Ai(DocumentAnalysisClient client)
        {
            _client = client;
        }

        public bool IsConfigured => _client is not null;

        public async Task<AnalyzeResult?> AnalyzeLayout(Stream doc)
        {
            return await Analyze(doc, "prebuilt-layout");
        }

        public async Task<AnalyzeResult?> AnalyzeDrawingNumber(Stream doc)
        {
            return await Analyze(doc, "DrawingNumbers3");
        }

        private async Task<AnalyzeResult?> Analyze(Stream doc, string modelId)
        {
            if (_client is null)
                return null;
            // Rewinds the stream, for example a MemoryStream that was just written, so the whole
            // document is sent; the stream must be seekable.
            doc.Position = 0;
            // WaitUntil.Completed keeps the await pending until the service has finished, so
            // operation.Value is ready to read.
            var operation = await _client.AnalyzeDocumentAsync(WaitUntil.Completed, modelId, doc);
            return operation.Value;
        }
        public async Task<DrawingInfo> ExtractDrawingNumber(byte[] pdf)
        {
            using var ms = new MemoryStream(pdf);
            return await ExtractDrawingNumber(ms);
        }
        public async Task<DrawingInfo> ExtractDrawingNumber(Stream doc)
        {
            AnalyzeResult? analysis = await AnalyzeDrawingNumber(doc);
            DrawingInfo info = new DrawingInfo();

            if (analysis is null)
                return info;

            // Keys are matched case-sensitively. If several documents return the same field, the
            // last one read wins because each match overwrites the earlier value.
            foreach (AnalyzedDocument d in analysis.Documents)
            {
                foreach (var kvPair in d.Fields)
                {
                    if (kvPair.Key == "number")
                        info.DrawingNumber = kvPair.Value.Content;
                    if (kvPair.Key == "rev")
                        info.Revision = kvPair.Value.Content;
                    if (kvPair.Key == "title")
                        info.Title = kvPair.Value.Content;
                    if (kvPair.Key == "date")
                        info.Date = kvPair.Value.Content;
                    if (kvPair.Key == "revname")
                        info.RevisionName = kvPair.Value.Content;

                }
            }

            return info;
        }
        /// <summary>
        /// Header text is lowercased before an exact match, so these entries must stay lowercase; a
        /// header such as "qty." would not match.
        /// </summary>
        static string[] quantitynames = ["qty", "quan", "quantity"];
        static string[] marknames = ["mark", "label"];
        static string[] desctriptionnames = ["description", "section"];
        static string[] notesnames = ["remarks", "notes"];
        public async Task<IEnumerable<BomLine>> ExtractBom(byte[] pdf)
        {
            using var ms = new MemoryStream(pdf);
            return await ExtractBom(ms);
        }
        public async Task<IEnumerable<BomLine>> ExtractBom(Stream doc)
        {
            AnalyzeResult? analysis = await AnalyzeLayout(doc);
            if (analysis is null)
                return Array.Empty<BomLine>();

            List<BomLine> lines = new();
            // These values live outside the table loop, so a later BOM table that lacks a header
            // keeps the index found in an earlier table. Any header never found stays at column 0.
            // The else-if chain below then gives column 0 to the first property tested against it,
            // starting with Quantity.
            bool splitLength = false;
            int markColumn = 0;
            int quantityColumn = 0;
            int descriptionColumn = 0;
            int lengthColumn = 0;
            int notesColumn = 0;
            int weightColumn = 0;
            foreach (var t in analysis.Tables)
            {
                // Only tables whose first cell reads "bill of material", in any case, are parsed.
                // Row 0 is taken as that title, row 1 as the headers and rows 2 onward as data.
                if ((t.Cells[0].Content).ToLower() == "bill of material")
                {
                    var rows = GetRows(t);

                    foreach (var c in rows[1].Cells)
                    {
                        if (quantitynames.Contains(c.Content.ToLower()))
                            quantityColumn = c.ColumnIndex;
                        if (marknames.Contains(c.Content.ToLower()))
                            markColumn = c.ColumnIndex;
                        if (desctriptionnames.Contains(c.Content.ToLower()))
                            descriptionColumn = c.ColumnIndex;
                        if (c.Content.ToLower() == "length")
                        {
                            lengthColumn = c.ColumnIndex;
                            splitLength = false;
                            // A two-column Length header means the length is split in two. For
                            // example, a header at column 3 spanning 2 columns puts column 3 into
                            // Length and column 4 into LengthInches.
                            if (c.ColumnSpan == 2)
                            {
                                splitLength = true;
                            }
                        }
                        if (c.Content.ToLower() == "weight")
                            weightColumn = c.ColumnIndex;
                        if (notesnames.Contains(c.Content.ToLower()))
                            notesColumn = c.ColumnIndex;
                    }

                    for (int i = 2; i < rows.Count; i++)
                    {
                        TableRow row = rows[i];
                        BomLine line = new BomLine();
                        line.SplitLength = splitLength;
                        foreach (var c in row.Cells)
                        {
                            if (c.ColumnIndex == quantityColumn)
                                line.Quantity = c.Content;
                            else if (c.ColumnIndex == markColumn)
                                line.Mark = c.Content;
                            else if (c.ColumnIndex == descriptionColumn)
                                line.Description = c.Content;
                            else if (c.ColumnIndex == lengthColumn)
                                line.Length = c.Content;
                            else if (c.ColumnIndex == lengthColumn + 1 && splitLength)
                                line.LengthInches = c.Content;
                            else if (c.ColumnIndex == weightColumn)
                                line.Weight = c.Content;
                            else if (c.ColumnIndex == notesColumn)
                                line.Notes = c.Content;
                        }
                        lines.Add(line);
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Creates one empty row for each of RowCount so every cell can be placed by its RowIndex;
        /// within a row, cells keep the order of table.Cells. A cell whose RowIndex is out of range
        /// is written to the console and skipped.
        /// </summary>
        public IList<TableRow> GetRows(DocumentTable table)
        {
            var rows = new List<TableRow>(table.RowCount);
            for (int i = 0; i < table.RowCount; i++) 
                rows.Add(new TableRow());

            foreach (var cell in table.Cells)
            {
                try
                {
                    rows[cell.RowIndex].Cells.Add(cell);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            return rows;
        }

    }
    public class TableRow
    {
        public IList<DocumentTableCell> Cells { get; set; } = new List<DocumentTableCell>();
    }
    /// <summary>
    /// Every value is the raw cell text, with no parsing. ExtractBom never sets Children.
    /// </summary>
    public class BomLine
    {
        public string? Mark { get; set; }
        public string? Quantity { get; set; }
        public string? Description { get; set; }
        public string? Length { get; set; }
        public string? LengthInches { get; set; }
        public string? Notes { get; set; }
        public string? Weight { get; set; }
        public bool SplitLength { get; set; }
        public IEnumerable<BomLine>? Children { get; set; }
    }
    /// <summary>
    /// A property stays null when the model returns no field with the matching key.
    /// </summary>
    public class DrawingInfo
    {
        public string? DrawingNumber { get; set; }
        public string? Revision { get; set; }
        public string? Title { get; set; }
        public string? Date { get; set; }
        public string? RevisionName { get; set; }
    }
}
