/*
 * Builds the customer revenue-contribution table by joining per-customer sums from TransactionsIn(r)
 * in memory with issued credit notes dated in the range, then deriving net and share and sorting.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

public sealed partial class ReportService : IReportService
{
    // ── Customer Profitability (revenue proxy) ──
    public async Task<ReportTable> GetCustomerProfitabilityAsync(ReportRequest r, CancellationToken ct)
    {
        // Grouping by both id and name keeps two customers with the same name apart; Gross sums
        // GrossAmount and Net sums TaxableAmount.
        var revenue = await TransactionsIn(r)
            .GroupBy(t => new { t.CorporateCustomerId, t.CorporateCustomer.NameEn })
            .Select(g => new { g.Key.CorporateCustomerId, g.Key.NameEn, Gross = g.Sum(t => t.GrossAmount), Discount = g.Sum(t => t.DiscountAmount), Net = g.Sum(t => t.TaxableAmount) })
            .ToListAsync(ct);

        // Credits are keyed by customer id; a customer with credits but no TransactionsIn(r) rows
        // never appears, because rows are built only from revenue.
        var credits = await db.CreditNotes.AsNoTracking()
            .Where(n => n.Status == NoteStatus.Issued && n.NoteDate >= r.From && n.NoteDate <= r.To)
            .GroupBy(n => n.CorporateCustomerId)
            .Select(g => new { g.Key, Amount = g.Sum(n => n.TaxableAmount) })
            .ToDictionaryAsync(x => x.Key, x => x.Amount, ct);

        // Missing credits count as zero, and the share denominator is total Net before credits;
        // for example, Net 1000 less a 200 credit gives 800.
        var rows = revenue
            .Select(x => new object?[] { x.NameEn, x.Gross, x.Discount, credits.GetValueOrDefault(x.CorporateCustomerId), x.Net - credits.GetValueOrDefault(x.CorporateCustomerId), Pct(x.Net - credits.GetValueOrDefault(x.CorporateCustomerId), revenue.Sum(t => t.Net)) })
            .OrderByDescending(x => (decimal)x[4]!)
            .ToList();

        // One flag per column, false only for Customer.
        return new ReportTable("Customer Profitability (Revenue Contribution)", Range(r), ["Customer", "Gross", "Discounts", "Credit notes", "Net revenue", "Share %"], rows, [false, true, true, true, true, true],
            "Direct service costs (fuel, driver wages, airline net fares) are not captured, so this shows revenue contribution, not margin.");
    }

    /// <summary>Share of a part in a total, in percent to one decimal; 0 when the total is 0.</summary>
    private static decimal Pct(decimal part, decimal total) => total == 0 ? 0m : Math.Round(part / total * 100, 1);
}
