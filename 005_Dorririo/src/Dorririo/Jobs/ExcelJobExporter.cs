/*
 * Writes a grid of objects to a new xlsx workbook. Row 0 holds the column headers, and each item
 * then fills one row with each named property turned into text. The workbook is saved to the
 * stream from FileService.SaveFile, which is given the xlsx extension, an export name and the
 * Documents folder. The EditView overload takes the rows and the column definitions from a view.
 */
using DevExpress.Spreadsheet;
using Calteto.Repository;
using Calteto.Services;
using Calteto.UI.Tools;
using Cards.Services;


namespace DorriRio.Jobs;

public class ExcelJobExporter
{
    public void Export(object[] items, (string Property, string Header)[] columns)
    {
        using (var workbook = new Workbook())
        {
            Worksheet worksheet = workbook.Worksheets[0];
            for (int cell = 0; cell < columns.Length; cell++)
                try
                {
                    // A header that cannot be written is sent to the error service, and the export
                    // carries on with the remaining columns.
                    worksheet.Cells[0, cell].SetValue(columns[cell].Header);
                }
                catch (Exception ex) { ErrorServiceFactory.Current.SendAsync(ex);  }


            for (int item = 0; item < items.Length; item++)
            {
                for (int cell = 0; cell < columns.Length; cell++)
                {
                    var prop = items[item].Property(columns[cell].Property);
                    if (prop != null)
                    {
                        object value = prop.Get();
                        // Data rows start at row 1 because row 0 holds the headers; null values
                        // become empty cells.
                        worksheet.Cells[item + 1, cell].SetValue(value?.ToString()??string.Empty);
                    }
                        var value1 = items[item].GetProperty(columns[cell].Property);
                        worksheet.Cells[item + 1, cell].SetValue(value1?.ToString()??string.Empty);
                }
            }


            using (var stream = GetSaveStream())
            {
                workbook.SaveDocument(stream!, DocumentFormat.Xlsx);
            }
        }
    }

    public void Export(EditView view)
    {
        object[] items = view.ItemsSet.OfType<object>().ToArray();
        (string Property, string Header)[] columns = view.DataColumns().Select(c => (c.PropertyName ?? string.Empty,c.Header ?? string.Empty)).ToArray();
        Export(items, columns);
    }

    public System.IO.Stream GetSaveStream()
    {
        return FileService.SaveFile("xlsx", "export", Environment.SpecialFolder.MyDocuments);
    }




}
