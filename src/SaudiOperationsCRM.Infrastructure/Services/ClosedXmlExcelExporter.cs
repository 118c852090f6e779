/*
 * Writes any list of rows to a single-sheet workbook and returns its bytes. Row 1 holds the merged
 * bold title, row 2 stays empty, row 3 holds the styled headers, and data starts at row 4, with
 * one cell per column delegate.
 */
using ClosedXML.Excel;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class ClosedXmlExcelExporter : IExcelExporter
{
    public byte[] Export<T>(string sheetName, string title, IEnumerable<T> rows, IReadOnlyList<ExcelColumn<T>> columns)
    {
        using var wb = new XLWorkbook();
        // Excel limits sheet names to 31 characters, so longer names are cut.
        var ws = wb.Worksheets.Add(sheetName.Length > 31 ? sheetName[..31] : sheetName);

        ws.Cell(1, 1).Value = title;
        ws.Range(1, 1, 1, columns.Count).Merge().Style.Font.SetBold().Font.SetFontSize(14);
        for (var c = 0; c < columns.Count; c++)
        {
            var cell = ws.Cell(3, c + 1);
            cell.Value = columns[c].Header;
            cell.Style.Font.SetBold().Fill.SetBackgroundColor(XLColor.FromHtml("#0F4C81")).Font.SetFontColor(XLColor.White);
        }

        var r = 4;
        foreach (var row in rows)
        {
            for (var c = 0; c < columns.Count; c++)
            {
                var cell = ws.Cell(r, c + 1);
                var value = columns[c].Value(row);
                // Numbers, dates and bools keep their native types so Excel can sort and sum them.
                // Null becomes an empty cell, a DateOnly becomes midnight of that day, and
                // anything else is written as text.
                cell.Value = value switch
                {
                    null => Blank.Value,
                    decimal d => d,
                    int i => i,
                    long l => l,
                    double dbl => dbl,
                    DateOnly date => date.ToDateTime(TimeOnly.MinValue),
                    DateTime dt => dt,
                    bool b => b,
                    _ => value.ToString()
                };
                // Without a column format, 1234.5 shows as 1,234.50 and dates show as
                // day/month/year.
                if (value is decimal)
                    cell.Style.NumberFormat.Format = columns[c].Format ?? "#,##0.00";
                if (value is DateOnly or DateTime)
                    cell.Style.DateFormat.Format = columns[c].Format ?? "dd/mm/yyyy";
            }
            r++;
        }

        ws.Columns().AdjustToContents(8, 60);
        // Freezing three rows keeps the title and headers visible while scrolling.
        ws.SheetView.FreezeRows(3);

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }
}
