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
public sealed class ReportService(IApplicationDbContext db, IPaymentQueries payments, IClock clock) : IReportService
{
    /// <summary>
    /// The four per-division booking reports reuse Bookings with a division filter, while the
    /// general booking report passes null to include all four. An unmapped type throws
    /// BusinessRuleException with code "Report.Unknown".
    /// </summary>
    public Task<ReportTable> RunAsync(ReportRequest r, CancellationToken ct = default) => r.Type switch
    {
        ReportType.CustomerRevenue => CustomerRevenue(r, ct),
        ReportType.DivisionRevenue => DivisionRevenue(r, ct),
        ReportType.MonthlyRevenue => MonthlyRevenue(r, ct),
        ReportType.ConsolidatedInvoices => Invoices(r, ct),
        ReportType.OutstandingPayments => Outstanding(r, ct),
        ReportType.Vat => Vat(r, ct),
        ReportType.Bookings => Bookings(r, null, ct),
        ReportType.AutoRentalBookings => Bookings(r, Domain.Enums.DivisionCode.AutoRental, ct),
        ReportType.ChauffeurBookings => Bookings(r, Domain.Enums.DivisionCode.Chauffeur, ct),
        ReportType.TravelBookings => Bookings(r, Domain.Enums.DivisionCode.Travel, ct),
        ReportType.HotelChauffeurBookings => Bookings(r, Domain.Enums.DivisionCode.HotelChauffeur, ct),
        ReportType.CustomerProfitability => Profitability(r, ct),
        ReportType.PaymentAging => Aging(r, ct),
        ReportType.CreditUtilization => Credit(r, ct),
        _ => throw new BusinessRuleException("Report.Unknown", $"Unknown report {r.Type}."),
    };

    /// <summary>
    /// Subtitle shared by every report that is bounded by the requested dates.
    /// </summary>
    private static string Range(ReportRequest r) => $"{r.From:dd/MM/yyyy} – {r.To:dd/MM/yyyy} · Amounts in SAR";
    /// <summary>
    /// Start bound is midnight at the beginning of From.
    /// </summary>
    private static DateTime S(ReportRequest r) => r.From.ToDateTime(TimeOnly.MinValue);
    /// <summary>
    /// End bound is midnight of the day after To, so the half-open range [S, E) covers all of the
    /// To day; a service at 23:59 on the To date is included.
    /// </summary>
    private static DateTime E(ReportRequest r) => r.To.AddDays(1).ToDateTime(TimeOnly.MinValue);

    private IQueryable<Domain.Entities.Operations.ServiceTransaction> Tx(ReportRequest r)
    {
        var s = S(r); var e = E(r);
        // Only Active transactions within the half-open date range count toward revenue.
        var q = db.ServiceTransactions.AsNoTracking().Where(t => t.Status == TransactionCommercialState.Active && t.ServiceDate >= s && t.ServiceDate < e);
        return r.CustomerId is null ? q : q.Where(t => t.CorporateCustomerId == r.CustomerId);
    }

    private async Task<ReportTable> CustomerRevenue(ReportRequest r, CancellationToken ct)
    {
        // Rows are grouped by the customer's English name and ordered by total, largest first.
        var d = await Tx(r).GroupBy(t => t.CorporateCustomer!.NameEn)
            .Select(g => new { g.Key, Count = g.Count(), Net = g.Sum(t => t.NetAmount), Vat = g.Sum(t => t.VatAmount), Total = g.Sum(t => t.TotalAmount) })
            .OrderByDescending(x => x.Total).ToListAsync(ct);
        var rows = d.Select(x => new object[] { x.Key, x.Count, x.Net, x.Vat, x.Total }).ToList();
        // The TOTAL row is summed in memory from the grouped rows and appended after sorting, so
        // it always comes last; on an empty range it holds zeros.
        rows.Add(["TOTAL", d.Sum(x => x.Count), d.Sum(x => x.Net), d.Sum(x => x.Vat), d.Sum(x => x.Total)]);
        return new("Customer-wise booking revenue", Range(r), ["Customer", "Bookings", "Net", "VAT", "Total"],
            rows, [false, false, true, true, true]);
    }

    private async Task<ReportTable> DivisionRevenue(ReportRequest r, CancellationToken ct)
    {
        // Same shape as the customer report, keyed by division name.
        var d = await Tx(r).GroupBy(t => t.Division!.NameEn)
            .Select(g => new { g.Key, Count = g.Count(), Net = g.Sum(t => t.NetAmount), Vat = g.Sum(t => t.VatAmount), Total = g.Sum(t => t.TotalAmount) })
            .OrderByDescending(x => x.Total).ToListAsync(ct);
        var rows = d.Select(x => new object[] { x.Key, x.Count, x.Net, x.Vat, x.Total }).ToList();
        rows.Add(["TOTAL", d.Sum(x => x.Count), d.Sum(x => x.Net), d.Sum(x => x.Vat), d.Sum(x => x.Total)]);
        return new("Division-wise booking revenue", Range(r), ["Division", "Bookings", "Net", "VAT", "Total"],
            rows, [false, false, true, true, true]);
    }

    private async Task<ReportTable> MonthlyRevenue(ReportRequest r, CancellationToken ct)
    {
        // Grouped by year and month and sorted in date order. There is no TOTAL row; month 3 is
        // labelled "03/" followed by the year.
        var g = await Tx(r).GroupBy(t => new { t.ServiceDate.Year, t.ServiceDate.Month })
            .Select(x => new { x.Key.Month, x.Key.Year, Count = x.Count(), Net = x.Sum(t => t.NetAmount), Vat = x.Sum(t => t.VatAmount), Total = x.Sum(t => t.TotalAmount) })
            .OrderBy(x => x.Year).ThenBy(x => x.Month).ToListAsync(ct);
        return new("Monthly revenue summary", Range(r), ["Month", "Bookings", "Net", "VAT", "Total"], g.Select(x => new object[] { $"{x.Month:D2}/{x.Year}", x.Count, x.Net, x.Vat, x.Total }).ToList(), [false, false, true, true, true]);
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
        var d = await InvoicesIn(r).OrderBy(i => i.InvoiceDate).Select(i => new object[] { i.InvoiceNumber ?? i.DraftReference!, i.InvoiceDate, i.CustomerNameEn, i.PeriodStart!, i.PeriodEnd!, i.Status.ToString(), i.TaxableAmount, i.VatAmount, i.GrandTotal, i.AmountPaid, i.BalanceDue, i.ZatcaStatus.ToString() }).ToListAsync(ct);
        return new("Consolidated Invoices", Range(r), ["Invoice", "Date", "Customer", "Period from", "Period to", "Status", "Taxable", "VAT", "Total", "Paid", "Balance", "ZATCA"], d, [false, false, false, false, false, false, true, true, true, true, true, false]);
    }

    private async Task<ReportTable> Outstanding(ReportRequest r, CancellationToken ct)
    {
        var today = clock.TodayInRiyadh;
        var issuedStatuses = new[] { InvoiceStatus.Issued, InvoiceStatus.PartiallyPaid, InvoiceStatus.Overdue };
        // Only issued, partially paid or overdue invoices that still have a positive balance are
        // listed.
        var q = InvoicesIn(r).Where(i => issuedStatuses.Contains(i.Status) && i.BalanceDue > 0);
        // The overdue-only option filters on the Overdue status rather than on the computed days.
        q = r.OverdueOnly ? q.Where(i => i.Status == InvoiceStatus.Overdue) : q;
        var d = await q.OrderBy(i => i.DueDate)
            .Select(i => new { i.InvoiceNumber, i.CustomerNameEn, i.InvoiceDate, i.DueDate, i.GrandTotal, i.AmountPaid, i.BalanceDue }).ToListAsync(ct);
        // Days overdue is today's day number minus the due date's, floored at zero. A due date 10
        // days ago gives 10, one 5 days ahead gives 0, and a missing due date is treated as today
        // and gives 0.
        var rows = d.Select(x => new object[] { x.InvoiceNumber!, x.CustomerNameEn, x.InvoiceDate, x.DueDate!, Math.Max(0, today.DayNumber - x.DueDate.GetValueOrDefault(today).DayNumber), x.GrandTotal, x.AmountPaid, x.BalanceDue }).ToList();
        // The subtitle shows today's date, but the invoice-date range from InvoicesIn still limits
        // the rows.
        return new(r.OverdueOnly ? "Overdue payments" : "Outstanding payments", $"As of {today:dd/MM/yyyy} · Amounts in SAR", ["Invoice", "Customer", "Invoice date", "Due date", "Days overdue", "Total", "Paid", "Balance"], rows, [false, false, false, false, false, true, true, true]);
    }

    private async Task<ReportTable> Vat(ReportRequest r, CancellationToken ct)
    {
        // Invoices with neither a taxable amount nor VAT are skipped. The rest are summed per tax
        // category and rate pair.
        var d = await InvoicesIn(r).Where(i => i.TaxableAmount > 0 || i.VatAmount > 0)
            .GroupBy(i => new { i.TaxCategory, i.VatRate })
            .Select(g => new { g.Key.TaxCategory, g.Key.VatRate, Taxable = g.Sum(i => i.TaxableAmount), Vat = g.Sum(i => i.VatAmount) })
            .OrderBy(g => g.TaxCategory).ToListAsync(ct);
        // The rate is formatted as a whole percentage, so 0.15 shows as 15 percent.
        var rows = d.Select(x => new object[] { $"Sales – {x.TaxCategory} @ {x.VatRate:P0}", x.Taxable, x.Vat }).ToList();
        rows.Add(["TOTAL", d.Sum(x => x.Taxable), d.Sum(x => x.Vat)]);
        return new("VAT summary", Range(r), ["Category", "Taxable amount", "VAT amount"], rows, [false, true, true]);
    }

    /// <summary>
    /// Reads up to four booking tables, each filtered on its own date field with the same half-open
    /// range. The queries are awaited one after another because a single DbContext does not run
    /// queries concurrently. Hotel chauffeur rows show the hotel's name in the Customer column.
    /// </summary>
    private async Task<ReportTable> Bookings(ReportRequest r, Domain.Enums.DivisionCode? division, CancellationToken ct)
    {
        var s = S(r); var e = E(r);
        var rows = new List<object[]>();
        if (division is null || division == Domain.Enums.DivisionCode.AutoRental)
            rows.AddRange((await db.AutoRentalBookings.AsNoTracking().Where(b => b.StartAt >= s && b.StartAt < e).Select(b => new { b.BookingNumber, b.StartAt, Customer = b.Customer!.NameEn, D = b.Notes ?? string.Empty, b.Status, Net = b.TotalAmount }).ToListAsync(ct))
                .Select(x => new object[] { "Auto Rental", x.BookingNumber, x.StartAt, x.Customer, x.D, x.Status.ToString(), x.Net }));
        if (division is null || division == Domain.Enums.DivisionCode.Chauffeur)
            rows.AddRange((await db.ChauffeurBookings.AsNoTracking().Where(b => b.PickupAt >= s && b.PickupAt < e).Select(b => new { b.BookingNumber, b.PickupAt, Customer = b.Customer!.NameEn, D = b.Notes ?? string.Empty, b.Status, Net = b.TotalAmount }).ToListAsync(ct))
                .Select(x => new object[] { "Chauffeur", x.BookingNumber, x.PickupAt, x.Customer, x.D, x.Status.ToString(), x.Net }));
        if (division is null || division == Domain.Enums.DivisionCode.Travel)
            rows.AddRange((await db.TravelBookings.AsNoTracking().Where(b => b.DepartureDate >= s && b.DepartureDate < e).Select(b => new { b.BookingNumber, Dep = b.DepartureDate, Customer = b.Customer!.NameEn, D = b.Notes ?? string.Empty, b.Status, Net = b.TotalAmount }).ToListAsync(ct))
                .Select(x => new object[] { "Travel Agency", x.BookingNumber, x.Dep, x.Customer, x.D, x.Status.ToString(), x.Net }));
        if (division is null || division == Domain.Enums.DivisionCode.HotelChauffeur)
            rows.AddRange((await db.HotelChauffeurBookings.AsNoTracking().Where(b => b.ServiceAt >= s && b.ServiceAt < e).Select(b => new { b.BookingNumber, At = b.ServiceAt, Customer = b.Hotel!.NameEn, D = b.Notes ?? string.Empty, b.Status, Net = b.TotalAmount }).ToListAsync(ct))
                .Select(x => new object[] { "Hotel Chauffeur", x.BookingNumber, x.At, x.Customer, x.D, x.Status.ToString(), x.Net }));
        // After merging, rows are sorted in memory by the date in column 2, so bookings from
        // different divisions interleave by date.
        return new("Bookings", Range(r), ["Division", "Number", "Date", "Customer", "Details", "Status", "Net"],
            rows.OrderBy(x => (DateTime)x[2]).ToList(), [false, false, false, false, false, false, true]);
    }

    private async Task<ReportTable> Profitability(ReportRequest r, CancellationToken ct)
    {
        var s = S(r); var e = E(r);
        // Revenue from the ledger; cost from the auto-rental bookings.
        var rev = await db.ServiceTransactions.AsNoTracking().Where(t => t.Status == TransactionCommercialState.Active && t.ServiceDate >= s && t.ServiceDate < e).GroupBy(t => new { t.CorporateCustomerId, t.CorporateCustomer!.NameEn })
            .Select(g => new { g.Key.CorporateCustomerId, g.Key.NameEn, Gross = g.Sum(t => t.TotalAmount), Discount = g.Sum(t => t.DiscountAmount), Net = g.Sum(t => t.NetAmount) }).ToListAsync(ct);
        // Sums InsuranceVoucherValue per customer over auto-rental bookings in the range. The
        // nullable sum turns an empty group into 0.
        var costs = await db.AutoRentalBookings.AsNoTracking().Where(b => b.StartAt >= s && b.StartAt < e)
            .GroupBy(b => b.CorporateCustomerId).Select(g => new { g.Key, Amount = g.Sum(b => (decimal?)b.InsuranceVoucherValue) ?? 0 }).ToListAsync(ct);
        var credits = costs.ToDictionary(c => c.Key, c => c.Amount);
        // The denominator is total net revenue minus every customer's cost, including customers
        // that have costs but no revenue row.
        decimal grossTotal = rev.Sum(x => x.Net) - credits.Values.Sum();
        var rows = rev.Select(x =>
        {
            // A customer with no auto-rental cost gets 0.
            var cost = credits.GetValueOrDefault(x.CorporateCustomerId);
            var margin = x.Net - cost;
            // Margin % is this customer's gross profit as a share of the overall denominator, to
            // one decimal. With net 1000, cost 200 and a denominator of 4000, the margin is 800
            // and the percentage is 20.0. A zero denominator yields 0 instead of dividing.
            return new object[] { x.NameEn, x.Gross, x.Discount, cost, margin, grossTotal == 0 ? 0m : Math.Round(margin / grossTotal * 100, 1) };
        }).OrderByDescending(x => (decimal)x[4]).ToList();
        return new("Customer Profitability", Range(r), ["Customer", "Gross Revenue", "Customer Discount", "Actual Cost", "Gross Profit", "Margin %"], rows, [false, true, true, true, true, true]);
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

    private async Task<ReportTable> Credit(ReportRequest r, CancellationToken ct)
    {
        // Covers only active customers with a positive credit limit, and ignores the report's
        // dates and CustomerId. Outstanding is the balance due on issued, partially paid or
        // overdue invoices. Unbilled is the total of active transactions not yet linked to an
        // invoice.
        var d = await db.CorporateCustomers.AsNoTracking().Where(c => c.Status == CustomerStatus.Active && c.CreditLimit > 0)
            .Select(c => new { c.NameEn, c.Status, Limit = c.CreditLimit, OutstandingBalance = c.Invoices.Where(i => i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.PartiallyPaid || i.Status == InvoiceStatus.Overdue).Sum(i => i.BalanceDue), Unbilled = c.ServiceTransactions.Where(t => t.Status == Domain.Enums.TransactionCommercialState.Active && t.InvoiceId == null).Sum(t => t.TotalAmount) }).ToListAsync(ct);
        // Committed is outstanding plus unbilled, and Available is the limit minus committed,
        // which can go negative. Utilization is committed over limit times 100, to one decimal.
        // With limit 50000, outstanding 20000 and unbilled 5000, committed is 25000, available is
        // 25000 and utilization is 50.0.
        var rows = d.Select(x => new object[] { x.NameEn, x.Status.ToString(), x.Limit, x.OutstandingBalance, x.Unbilled, x.OutstandingBalance + x.Unbilled, x.Limit - x.OutstandingBalance - x.Unbilled, x.Limit == 0 ? 0m : Math.Round((x.OutstandingBalance + x.Unbilled) / x.Limit * 100, 1) }).ToList();
        return new("Credit Utilization", $"As of {clock.TodayInRiyadh:dd/MM/yyyy}", ["Customer", "Status", "Credit limit", "Outstanding", "Unbilled", "Committed", "Available", "Utilization %"], rows, [false, false, true, true, true, true, true, true]);
    }
}
