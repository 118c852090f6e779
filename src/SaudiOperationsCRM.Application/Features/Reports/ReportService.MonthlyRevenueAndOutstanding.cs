/*
 * Produces two report tables: monthly transaction totals and a list of invoices that still have a
 * balance. Both can be narrowed to one customer. Each method runs a single query, then turns the
 * results into rows whose cells follow the order of the column headers.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

public sealed partial class ReportService : IReportService
{
    public async Task<ReportTable> MonthlyRevenueAsync(ReportRequest r, CancellationToken ct = default)
    {
        // Grouping and summing happen in the query, so only one row per year and month comes back,
        // sorted by year and then month.
        var groups = await TransactionsIn(r)
            .GroupBy(t => new { t.ServiceDate.Year, t.ServiceDate.Month })
            .Select(g => new
            {
                g.Key.Year,
                g.Key.Month,
                Count = g.Count(),
                Net = g.Sum(t => t.TaxableAmount),
                Vat = g.Sum(t => t.TaxAmount),
                Total = g.Sum(t => t.TotalAmount)
            })
            .OrderBy(x => x.Year)
            .ThenBy(x => x.Month)
            .ToListAsync(ct);
        // The month cell pads the month to two digits before the year. The boolean flags line up
        // one-to-one with the headers, with true on the count and money columns.
        return new ReportTable(
            "Monthly Revenue",
            Range(r),
            ["Month", "Transactions", "Net revenue", "VAT", "Total"],
            groups.Select(x => new object[] { $"{x.Month:D2}/{x.Year}", x.Count, x.Net, x.Vat, x.Total }).ToList(),
            [false, true, true, true, true]);
    }

    public async Task<ReportTable> OutstandingPaymentsAsync(ReportRequest r, CancellationToken ct = default)
    {
        // Today's date is read once, so every row measures overdue days from the same day.
        var today = clock.TodayInRiyadh;
        // An invoice is listed only if it has a positive balance and one of these three statuses.
        var invoices = db.Invoices.AsNoTracking().Where(i => i.BalanceDue > 0
            && (i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.PartiallyPaid || i.Status == InvoiceStatus.Overdue));
        if (r.CustomerId is not null)
            invoices = invoices.Where(i => i.CorporateCustomerId == r.CustomerId);
        var rows = await invoices
            .OrderBy(i => i.DueDate)
            .Select(i => new
            {
                i.InvoiceNumber,
                i.CustomerNameEn,
                i.InvoiceDate,
                i.DueDate,
                i.GrandTotal,
                i.AmountPaid,
                i.BalanceDue
            })
            .ToListAsync(ct);
        return new ReportTable(
            "Outstanding Payments",
            $"As of {today:dd/MM/yyyy} · Amounts in SAR",
            ["Invoice", "Customer", "Invoice date", "Due date", "Days overdue", "Total", "Paid", "Balance"],
            rows.Select(x =>
            {
                // Example: a due date 10 days before today gives 10, and a future due date gives a
                // negative number. A missing due date gives 0.
                var overdue = x.DueDate is { } due
                    ? today.DayNumber - due.DayNumber
                    : 0;
                // The cast gives the collection expression an object array type.
                return (object[])
                [
                    x.InvoiceNumber,
                    x.CustomerNameEn,
                    x.InvoiceDate.ToString("dd/MM/yyyy"),
                    x.DueDate?.ToString("dd/MM/yyyy") ?? "",
                    overdue,
                    x.GrandTotal,
                    x.AmountPaid,
                    x.BalanceDue
                ];
            }).ToList(),
            [false, false, false, false, true, true, true, true]);
    }
}
