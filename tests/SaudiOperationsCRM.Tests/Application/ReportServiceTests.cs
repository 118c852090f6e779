/* Every report type reaches a working report over the seeded demo data. */
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Reports;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Application;

[Collection(AppCollection.Name)]
public sealed class ReportServiceTests(AppFactory app)
{
    public static TheoryData<ReportType> Types => new(Enum.GetValues<ReportType>());

    [Theory]
    [MemberData(nameof(Types))]
    public async Task Each_report_type_returns_a_table_whose_rows_match_its_headers(ReportType type)
    {
        var table = await app.Services.AsJobAsync("tests", sp =>
        {
            var today = sp.GetRequiredService<IClock>().TodayInRiyadh;
            return sp.GetRequiredService<IReportService>().RunAsync(new ReportRequest(type, today.AddMonths(-7), today));
        });

        Assert.NotEmpty(table.Headers);
        Assert.Equal(table.Headers.Count, table.NumericColumns.Count);
        Assert.NotEmpty(table.Rows);
        Assert.All(table.Rows, row => Assert.Equal(table.Headers.Count, row.Length));
    }
}
