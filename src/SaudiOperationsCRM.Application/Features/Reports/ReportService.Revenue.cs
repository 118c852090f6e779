/*
 * Builds revenue tables: TransactionsIn supplies the transactions, the database query groups and
 * sums them, and a TOTAL row is then computed in memory from the grouped rows. Both methods differ
 * only in grouping key, headings and ordering.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
namespace SaudiOperationsCRM.Application.Features.Reports;

public sealed partial class ReportService : IReportService
{
    public async Task<ReportTable> CustomerRevenueAsync(ReportRequest r, CancellationToken ct)
    {
        // Grouping by English name merges customers sharing a name; rows A net 100 and B net 300
        // list B first.
        var rows = await TransactionsIn(r).GroupBy(t => t.CorporateCustomer.NameEn).Select(g => new { Key = g.Key, Count = g.Count(), Net = g.Sum(t => t.TaxableAmount), Vat = g.Sum(t => t.TaxAmount), Total = g.Sum(t => t.TotalAmount) }).OrderByDescending(x => x.Net).ToListAsync(ct);
        // The TOTAL row re-sums the grouped rows, so for those two rows its net is 400; with no
        // transactions only a zero TOTAL row remains.
        return new ReportTable("Customer-wise Revenue", Range(r), new[] { "Customer", "Transactions", "Net revenue", "VAT", "Total" }, rows.Select(x => new object[] { x.Key, x.Count, x.Net, x.Vat, x.Total }).Append(new object[] { "TOTAL", rows.Sum(x => x.Count), rows.Sum(x => x.Net), rows.Sum(x => x.Vat), rows.Sum(x => x.Total) }).ToList(), new[] { false, true, true, true, true }, null);
    }

    public async Task<ReportTable> DivisionRevenueAsync(ReportRequest r, CancellationToken ct)
    {
        // No ordering is applied, so division rows keep the order the query returns.
        var rows = await TransactionsIn(r).GroupBy(t => t.BusinessDivision.NameEn).Select(g => new { Key = g.Key, Count = g.Count(), Net = g.Sum(t => t.TaxableAmount), Vat = g.Sum(t => t.TaxAmount), Total = g.Sum(t => t.TotalAmount) }).ToListAsync(ct);
        return new ReportTable("Division-wise Revenue", Range(r), new[] { "Division", "Transactions", "Net revenue", "VAT", "Total" }, rows.Select(x => new object[] { x.Key, x.Count, x.Net, x.Vat, x.Total }).Append(new object[] { "TOTAL", rows.Sum(x => x.Count), rows.Sum(x => x.Net), rows.Sum(x => x.Vat), rows.Sum(x => x.Total) }).ToList(), new[] { false, true, true, true, true }, null);
    }
}
