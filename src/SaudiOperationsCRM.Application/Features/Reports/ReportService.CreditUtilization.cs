/*
 * Reads each corporate customer's balance, current credit limit and unbilled transaction total in
 * one query, then derives the used, available and utilization columns in memory.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

public sealed partial class ReportService : IReportService
{
    /// <summary>
    /// A null CustomerId reports every customer; otherwise only the matching one.
    /// </summary>
    public async Task<ReportTable> CreditUtilizationAsync(ReportRequest r, CancellationToken ct = default)
    {
        // Read once so the limit filter and the subtitle share one date.
        var today = clock.TodayInRiyadh;
        // Overlapping limits resolve to the latest EffectiveFrom, and no limit gives 0; the
        // nullable cast turns an empty Sum into null, hence 0.
        var rows = await db.CorporateCustomers.AsNoTracking()
            .Where(c => r.CustomerId == null || c.Id == r.CustomerId)
            .Select(c => new { c.NameEn, c.Status, c.OutstandingBalance,
                               Limit = c.CreditLimits.Where(l => l.EffectiveFrom <= today && (l.EffectiveTo == null || l.EffectiveTo >= today))
                                                     .OrderByDescending(l => l.EffectiveFrom).Select(l => l.Amount).FirstOrDefault(),
                               Unbilled = db.ServiceTransactions.Where(t => t.CorporateCustomerId == c.Id && (t.BillingStatus == BillingStatus.Pending || t.BillingStatus == BillingStatus.Locked))
                                                     .Sum(t => (decimal?)t.TotalAmount) ?? 0m })
            .ToListAsync(ct);
        // A zero limit reports 0% instead of dividing; e.g. outstanding 3000, unbilled 1500 and
        // limit 10000 give 45.0% and 5500 available.
        return new ReportTable("Credit Utilization", $"As of {today:dd/MM/yyyy} · Amounts in SAR",
            new[] { "Customer","Status","Credit limit","Outstanding","Unbilled","Used","Available","Utilization %" },
            rows.Select(x => new object[] { x.NameEn, x.Status.ToString(), x.Limit,
                x.OutstandingBalance, x.Unbilled, x.OutstandingBalance + x.Unbilled,
                x.Limit - x.OutstandingBalance - x.Unbilled,
                x.Limit == 0 ? 0m : Math.Round((x.OutstandingBalance + x.Unbilled) / x.Limit * 100, 1) }).ToList(),
            NumericColumns: new[] { false, false, true, true, true, true, true, true });
    }
}
