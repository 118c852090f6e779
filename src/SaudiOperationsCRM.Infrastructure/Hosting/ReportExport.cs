/*
 * Turns a ReportTable into Excel or PDF bytes through the injected exporters and builds download
 * file names. Excel gets the raw row values with a format per column. PDF gets rows already
 * formatted by the table.
 */
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Hosting;

/// <summary>
/// Serialises a tabular report for the two downloadable formats.
/// </summary>
public static class ReportExport
{
    public static byte[] ToExcel(this Application.Features.Reports.ReportTable table, IExcelExporter excel)
    {
        // Builds one column per header, and the captured index i reads the same position from
        // every row. NumericColumns must be at least as long as Headers. Numeric columns show
        // thousands separators and two decimals, so 1234.5 appears as 1,234.50.
        var cols = table.Headers.Select((h, i) => new ExcelColumn<object[]>(h,
            r => r[i], table.NumericColumns[i] ? "#,##0.00" : null)).ToList();
        // Only the sheet name is sanitised. The heading keeps the full title and subtitle.
        return excel.Export<object[]>(Sheet(table.Title), $"{table.Title} – {table.Subtitle}", table.Rows, cols);
    }

    /// <summary>
    /// A tabular report as a print-ready PDF. The rows are formatted by the report itself
    /// before they go onto the page.
    /// </summary>
    public static byte[] ToPdf(this Application.Features.Reports.ReportTable table, IPdfDocumentService pdf)
        => pdf.Table(table.Title,
            table.Note == null ? table.Subtitle : $"{table.Subtitle} · {table.Note}",
            table.Headers,
            table.Rows.Select(table.FormatRow).ToList());

    /// <summary>A filesystem-safe download name, e.g. <c>Contracts_20260517.xlsx</c>.</summary>
    public static string FileName(this Application.Features.Reports.ReportTable table, string extension)
        => $"{new string(table.Title.Where(char.IsLetterOrDigit).ToArray())}_{DateTime.UtcNow:yyyyMMdd}.{extension}";

    /// <summary>
    /// Keeps letters, digits and spaces, then cuts the name to 31 characters, the Excel limit for
    /// sheet names.
    /// </summary>
    private static string Sheet(string title)
        => new(title.Where(c => char.IsLetterOrDigit(c) || c == ' ').ToArray().Take(31).ToArray());
}
