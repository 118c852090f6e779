/* The reports page: every report type on screen, and the exports to Excel (same rows as the screen)
   and to PDF. */
using System.Net;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using SaudiOperationsCRM.Application.Features.Reports;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Reports;

/// <summary>
/// Tests in this collection share one AppFactory and its signed-in application.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class ReportTests(AppFactory app)
{
    [Fact]
    public async Task Every_report_shows_on_screen_and_exports_to_excel_and_pdf()
    {
        using var admin = await app.SignInAsync();
        // Every ReportType value must render a table body, even when it has no rows.
        foreach (var type in Enum.GetValues<ReportType>())
            Assert.Contains("<tbody>", await admin.GetStringAsync($"/Reports?type={type}&from=2020-01-01"));

        var screen = await admin.GetStringAsync("/Reports?type=Vat&from=2020-01-01");
        // Slicing from <tbody> skips the header, and the regex takes the first cell of each body
        // row, HTML-decoded so it can be compared with plain worksheet text.
        var firstCells = Regex.Matches(screen[screen.IndexOf("<tbody>")..], @"<tr>\s*<td[^>]*>(.*?)</td>")
            .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        Assert.NotEmpty(firstCells);
        using var workbook = new XLWorkbook(new MemoryStream(await admin.GetByteArrayAsync("/Reports?type=Vat&from=2020-01-01&format=xlsx")));
        // Only rows after the third are compared, as the first three used rows are not data, and
        // the first column must match the screen cells in the same order.
        Assert.Equal(firstCells, workbook.Worksheet(1).RowsUsed().Where(r => r.RowNumber() > 3).Select(r => r.Cell(1).GetString()));

        // The PDF export is checked only by its first four bytes, the "%PDF" signature.
        Assert.Equal("%PDF"u8.ToArray(), (await admin.GetByteArrayAsync("/Reports?type=CustomerRevenue&format=pdf"))[..4]);
    }
}
