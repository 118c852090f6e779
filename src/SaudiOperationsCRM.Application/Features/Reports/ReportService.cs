/*
 * Builds report tables from the database. RunAsync maps each report type to a private query
 * method. Every method returns a title, a subtitle, column headers, rows as object arrays and one
 * flag per column that is true for the amount columns. Revenue reports share one filter over
 * active service transactions, and invoice reports share one filter over non-cancelled invoices;
 * both are narrowed to a single customer when CustomerId is set. Aging comes from the payment
 * queries service, and every "As of" subtitle takes today's date in Riyadh from the clock.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Reports;

/// <summary>Report definitions — each returns a uniform table.</summary>
public sealed partial class ReportService(IApplicationDbContext db, IPaymentQueries payments, IClock clock) : IReportService
{
    /// <summary>
    /// The four per-division booking reports reuse Bookings with a division filter, while the
    /// general booking report passes null to include all four. An unmapped type throws
    /// BusinessRuleException with code "Report.Unknown".
    /// </summary>
    public Task<ReportTable> RunAsync(ReportRequest r, CancellationToken ct = default) => r.Type switch
    {
        ReportType.CustomerRevenue => CustomerRevenueAsync(r, ct),
        ReportType.DivisionRevenue => DivisionRevenueAsync(r, ct),
        ReportType.MonthlyRevenue => MonthlyRevenueAsync(r, ct),
        ReportType.ConsolidatedInvoices => Invoices(r, ct),
        ReportType.OutstandingPayments => OutstandingPaymentsAsync(r, ct),
        ReportType.Vat => Vat(r, ct),
        ReportType.Bookings => BookingsAsync(r, null, ct),
        ReportType.AutoRentalBookings => BookingsAsync(r, DivisionCode.AutoRental, ct),
        ReportType.ChauffeurBookings => BookingsAsync(r, DivisionCode.Chauffeur, ct),
        ReportType.TravelBookings => BookingsAsync(r, DivisionCode.Travel, ct),
        ReportType.HotelChauffeurBookings => BookingsAsync(r, DivisionCode.HotelChauffeur, ct),
        ReportType.CustomerProfitability => GetCustomerProfitabilityAsync(r, ct),
        ReportType.PaymentAging => Aging(r, ct),
        ReportType.CreditUtilization => CreditUtilizationAsync(r, ct),
        _ => throw new BusinessRuleException("Report.Unknown", $"Unknown report {r.Type}."),
    };

    /// <summary>
    /// Subtitle shared by every report that is bounded by the requested dates.
    /// </summary>
    private static string Range(ReportRequest r) => $"{r.From:dd/MM/yyyy} – {r.To:dd/MM/yyyy} · Amounts in SAR";
    /// <summary>
    /// Start bound is midnight at the beginning of From.
    /// </summary>
    private static DateTime RangeStart(ReportRequest r) => r.From.ToDateTime(TimeOnly.MinValue);
    /// <summary>
    /// End bound is midnight of the day after To, so the half-open range [RangeStart, RangeEnd)
    /// covers all of the To day; a service at 23:59 on the To date is included.
    /// </summary>
    private static DateTime RangeEnd(ReportRequest r) => r.To.AddDays(1).ToDateTime(TimeOnly.MinValue);

    private IQueryable<Domain.Entities.Operations.ServiceTransaction> TransactionsIn(ReportRequest r)
    {
        var s = RangeStart(r); var e = RangeEnd(r);
        // Only Active transactions within the half-open date range count toward revenue.
        var q = db.ServiceTransactions.AsNoTracking().Where(t => t.Status == TransactionStatus.Active && t.ServiceDate >= s && t.ServiceDate < e);
        return r.CustomerId is null ? q : q.Where(t => t.CorporateCustomerId == r.CustomerId);
    }

    private IQueryable<Domain.Entities.Billing.Invoice> InvoicesIn(ReportRequest r)
    {
        // Unlike the transaction filter, this compares InvoiceDate directly with From and To, both
        // inclusive, and drops cancelled invoices.
        var q = db.Invoices.AsNoTracking().Where(i => i.InvoiceDate >= r.From && i.InvoiceDate <= r.To && i.Status != InvoiceStatus.Cancelled);
        return r.CustomerId is null ? q : q.Where(i => i.CorporateCustomerId == r.CustomerId);
    }

    private async Task<ReportTable> Invoices(ReportRequest r, CancellationToken ct)
    {
        // Invoices that have no number yet show their draft reference. Status and ZATCA state are
        // rendered as enum names.
        var d = await InvoicesIn(r).OrderBy(i => i.InvoiceDate).Select(i => new object[] { i.InvoiceNumber ?? i.DraftReference, i.InvoiceDate, i.CustomerNameEn, i.PeriodStart, i.PeriodEnd, i.Status.ToString(), i.TaxableAmount, i.VatAmount, i.GrandTotal, i.AmountPaid, i.BalanceDue, i.ZatcaStatus.ToString() }).ToListAsync(ct);
        return new("Consolidated Invoices", Range(r), ["Invoice", "Date", "Customer", "Period from", "Period to", "Status", "Taxable", "VAT", "Total", "Paid", "Balance", "ZATCA"], d, [false, false, false, false, false, false, true, true, true, true, true, false]);
    }

    private async Task<ReportTable> Vat(ReportRequest r, CancellationToken ct)
    {
        // The invoices' VAT breakdown rows are summed per tax category and rate pair; rows with
        // neither a taxable amount nor VAT are skipped.
        var ids = InvoicesIn(r).Select(i => i.Id);
        var d = await db.InvoiceTaxBreakdowns.AsNoTracking().Where(b => ids.Contains(b.InvoiceId) && (b.TaxableAmount > 0 || b.VatAmount > 0))
            .GroupBy(b => new { b.TaxCategory, b.VatRate })
            .Select(g => new { g.Key.TaxCategory, g.Key.VatRate, Taxable = g.Sum(b => b.TaxableAmount), Vat = g.Sum(b => b.VatAmount) })
            .OrderBy(g => g.TaxCategory).ToListAsync(ct);
        // The rate is formatted as a whole percentage, so 0.15 shows as 15 percent.
        var rows = d.Select(x => new object[] { $"Sales – {x.TaxCategory} @ {x.VatRate:P0}", x.Taxable, x.Vat }).ToList();
        rows.Add(["TOTAL", d.Sum(x => x.Taxable), d.Sum(x => x.Vat)]);
        return new("VAT summary", Range(r), ["Category", "Taxable amount", "VAT amount"], rows, [false, true, true]);
    }

    private async Task<ReportTable> Aging(ReportRequest r, CancellationToken ct)
    {
        // Delegates to IPaymentQueries.GetAgingAsync so the report and AR Aging consume
        // one source.
        var rows = await payments.GetAgingAsync(r.CustomerId, ct);

        // Each aging row becomes one line with its five buckets and total, in the order returned
        // by GetAgingAsync.
        var data = rows.Select(x => new object[] { x.CustomerName, x.Current, x.Days1To30, x.Days31To60, x.Days61To90, x.Over90, x.Total }).ToList();
        // The TOTAL row sums each bucket across all customers.
        data.Add(new object[] { "TOTAL", rows.Sum(x => x.Current), rows.Sum(x => x.Days1To30), rows.Sum(x => x.Days31To60), rows.Sum(x => x.Days61To90), rows.Sum(x => x.Over90), rows.Sum(x => x.Total) });
        return new("Payment Aging", $"As of {clock.TodayInRiyadh:dd/MM/yyyy} · Amounts in SAR",
            ["Customer", "Not due", "1–30", "31–60", "61–90", "90+", "Total"], data,
            [false, true, true, true, true, true, true]);
    }
}
