/*
 * Assembles a dashboard snapshot from completed service transactions, four kinds of booking,
 * invoices, payments and customer credit limits. GetAsync first resolves a date window, then
 * builds one filtered query of completed transactions (tx) that it reuses for per-division
 * revenue, the unbilled amount and the monthly series. Private helpers count bookings per
 * division, list the next upcoming bookings and build the twelve-month revenue series. Every read
 * is no-tracking and awaited in sequence on the same context, and the customer filter is applied
 * to each source on its own.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Dashboard;

/// <summary>
/// Holds no state between calls; the injected clock supplies the Riyadh calendar date that anchors
/// the default window, credit-limit validity, overdue checks and the monthly series.
/// </summary>
public sealed class DashboardQueries(IApplicationDbContext db, IClock clock) : IDashboardQueries
{
    public async Task<DashboardDto> GetAsync(DashboardFilter f, CancellationToken ct = default)
    {
        var today = clock.TodayInRiyadh;

        DateOnly from, to;
        // Billing year and month override From/To only when both are set; either one alone falls
        // through to the default window.
        if (f.BillingYear is { } year && f.BillingMonth is { } month)
        {
            from = new DateOnly(year, month, 1);
            // Taking the first of the next month and stepping back one day gives the true last
            // day, so a leap-year month 2 runs from the 1st to the 29th.
            to   = new DateOnly(year, month, 1).AddMonths(1).AddDays(-1);
        }
        else
        {
            // Default window: three months back through the end of the current month
            from = f.From ?? new DateOnly(today.Year, today.Month, 1).AddMonths(-3);
            // From and To default independently; when today falls in month 5, from is the 1st of
            // month 2 and to is the last day of month 5, which covers four calendar months.
            to   = f.To   ?? new DateOnly(today.Year, today.Month, 1).AddMonths(1).AddDays(-1);
        }
        var fromDt = from.ToDateTime(TimeOnly.MinValue);
        // toDt is midnight after the last day, so the DateTime filters below use an exclusive
        // upper bound that still includes every time on the last day.
        var toDt   = to.AddDays(1).ToDateTime(TimeOnly.MinValue);

        // ---- Revenue + counts per service line (grouped queries) ----
        var tx = db.ServiceTransactions.AsNoTracking()
            .Where(t => t.Status == TransactionStatus.Active);
        if (f.CustomerId is { } cid) tx = tx.Where(t => t.CorporateCustomerId == cid);
        if (f.Division is { } div) tx = tx.Where(t => t.BusinessDivision.Code == div);
        // Service type is a substring match, not an equality test.
        if (!string.IsNullOrWhiteSpace(f.ServiceType)) tx = tx.Where(t => t.ServiceType.Contains(f.ServiceType));

        // Groups by division id inside the window; divisions with no completed transactions are
        // simply absent from the list, not present with zero.
        var revenueByDivision = await tx
            .Where(t => t.ServiceDate >= fromDt && t.ServiceDate < toDt)
            .GroupBy(t => t.BusinessDivisionId)
            .Select(g => new
            {
                DivisionId = g.Key,
                Revenue = g.Sum(t => t.TaxableAmount),
                Vat = g.Sum(t => t.TaxAmount),
                Count = g.Count()
            })
            .ToListAsync(ct);

        // ---- Bookings per division ----
        var divisions = await db.BusinessDivisions.AsNoTracking().OrderBy(d => d.SortOrder).ToListAsync(ct);

        // Bookings are filtered by customer, booking status and the same window, but not by
        // division or service type.
        var bookingCounts = await CountBookingsAsync(f, fromDt, toDt, ct);

        // Iterates every division in SortOrder, so lines with no activity still appear with zeros
        // unless the division filter narrows it to one.
        var kpis = divisions
            .Where(d => f.Division is null || d.Code == f.Division)
            .Select(d =>
            {
                // An in-memory lookup; a missing division yields null and a revenue of 0.
                var rev = revenueByDivision.FirstOrDefault(x => x.DivisionId == d.Id);
                // Only the four codes filled by CountBookingsAsync have entries; any other code
                // gets the default tuple (0, 0).
                var counts = bookingCounts.GetValueOrDefault(d.Code);
                return new DivisionKpiDto(d.Code, d.NameEn, d.NameAr,
                    counts.Total, counts.Open, rev?.Revenue ?? 0m);
            })
            .ToList();

        // ---- Credit + receivables ----
        var inv = db.Invoices.AsNoTracking().Where(i => i.Status != InvoiceStatus.Cancelled);
        if (f.CustomerId is { } cid2) inv = inv.Where(i => i.CorporateCustomerId == cid2);
        if (f.InvoiceStatus is { } st) inv = inv.Where(i => i.Status == st);

        // Unbilled covers invoices not yet issued, and issued covers those still carrying a
        // balance; a status filter can leave one of them empty. Neither is limited to the date
        // window.
        var unbilled = inv.Where(i => i.Status == InvoiceStatus.Draft
                                   || i.Status == InvoiceStatus.PendingApproval
                                   || i.Status == InvoiceStatus.Approved);
        var issued = inv.Where(i => i.Status == InvoiceStatus.Issued
                                 || i.Status == InvoiceStatus.PartiallyPaid
                                 || i.Status == InvoiceStatus.Overdue);

        // Payment dates are DateOnly, so this bound is inclusive at both ends, unlike the DateTime
        // filters above.
        var pay = db.Payments.AsNoTracking().Where(p => p.PaymentDate >= from && p.PaymentDate <= to);
        if (f.CustomerId is { } cid3) pay = pay.Where(p => p.CorporateCustomerId == cid3);

        var custs = db.CorporateCustomers.AsNoTracking().Where(c => c.Status == CustomerStatus.Active);
        if (f.CustomerId is { } cid4) custs = custs.Where(c => c.Id == cid4);
        // For each active customer, takes the amount of the latest-starting limit in effect today;
        // a customer with no limit in effect adds nothing to the total.
        var limits = await custs.Select(c => c.CreditLimits
            .Where(l => l.EffectiveFrom <= today && (l.EffectiveTo == null || l.EffectiveTo >= today))
            .OrderByDescending(l => l.EffectiveFrom).Select(l => l.Amount).FirstOrDefault())
            .ToListAsync(ct);

        var exposure = await custs.SumAsync(c => c.OutstandingBalance, ct);
        // This reuses tx without the date window, so it counts every matching completed
        // transaction not yet invoiced (Pending, or Locked on a draft), at its gross amount.
        var unbilledAmt = await tx.Where(t => t.BillingStatus == BillingStatus.Pending || t.BillingStatus == BillingStatus.Locked)
                                  .SumAsync(t => t.TotalAmount, ct);
        var creditLimit = limits.Sum();
        // Exposure is the active customers' outstanding balances plus that unbilled amount.
        var exposureTotal = exposure + unbilledAmt;

        // Customer, division and service type are passed on; the order by CompletedAt and Take(10)
        // decide which rows appear.
        var recent = await TransactionQueries.Apply(db.ServiceTransactions.AsNoTracking(),
                new TransactionFilter(f.CustomerId, f.Division, null, null, null, null, f.ServiceType, 1, 20, null))
            .OrderByDescending(t => t.CompletedAt)
            .Take(10)
            .Select(t => new TransactionListItemDto(
                t.Id, t.TransactionNumber, t.CorporateCustomerId, t.CorporateCustomer.NameEn,
                t.BusinessDivision.Code, t.BusinessDivision.NameEn, t.ServiceType, t.BookingReference,
                t.ServiceDate, t.Description, t.TaxableAmount, t.TaxAmount, t.TotalAmount,
                t.Status, t.BillingStatus, t.InvoiceReference, t.CompletedAt, t.CreatedAt))
            .ToListAsync(ct);
        // The series uses tx, so the customer, division and service-type filters apply, but the
        // chosen date window does not.
        var monthly = await MonthlySeriesAsync(tx, today, divisions, ct);

        // Gross revenue is net plus VAT, and the bookings total comes from kpis, so the division
        // filter applies to it. Overdue means an issued invoice whose DueDate is before today.
        // Utilisation is exposure over limit as a percentage to one decimal: an exposure of 75,000
        // against a limit of 200,000 gives 37.5, and a zero limit gives 0 instead of dividing.
        return new DashboardDto(
            from, to,
            revenueByDivision.Sum(r => r.Revenue + r.Vat),
            revenueByDivision.Sum(r => r.Revenue),
            revenueByDivision.Sum(r => r.Vat),
            kpis.Sum(d => d.Bookings),
            kpis,

            await unbilled.CountAsync(ct),
            await unbilled.SumAsync(i => i.GrandTotal, ct),
            await issued.SumAsync(i => i.BalanceDue, ct),
            await pay.SumAsync(p => p.Amount, ct),
            await issued.Where(i => i.DueDate < today).SumAsync(i => i.BalanceDue, ct),

            creditLimit,
            exposureTotal,
            creditLimit > 0 ? Math.Round(exposureTotal / creditLimit * 100, 1) : 0,
            unbilledAmt,

            await UpcomingAsync(f, ct),
            recent,
            monthly);
    }

    /// <summary>
    /// Returns (Total, Open) per division code, where Open counts only Confirmed bookings. Each
    /// division runs two count queries against its own date column.
    /// </summary>
    private async Task<Dictionary<DivisionCode, (int Total, int Open)>> CountBookingsAsync(
        DashboardFilter f, DateTime from, DateTime to, CancellationToken ct)
    {
        var result = new Dictionary<DivisionCode, (int, int)>();
        var cid = f.CustomerId;
        // The status filter narrows Total as well, so filtering on any status other than Confirmed
        // makes Open 0.
        var st = f.BookingStatus;

        // Rental Cars — StartAt|CorporateCustomerId
        {
            // A rental is dated by StartAt inside the half-open window [from, to).
            var q = db.RentalBookings.AsNoTracking()
                .Where(b => b.StartAt >= from && b.StartAt < to
                         && (cid == null || b.CorporateCustomerId == cid)
                         && (st == null || b.Status == st));
            var total = await q.CountAsync(ct);
            var open  = await q.CountAsync(b => b.Status == BookingStatus.Confirmed, ct);
            result[DivisionCode.AutoRental] = (total, open);
        }
        // Chauffeur — PickupAt|CorporateCustomerId
        {
            var q = db.ChauffeurBookings.AsNoTracking()
                .Where(b => b.PickupAt >= from && b.PickupAt < to
                         && (cid == null || b.CorporateCustomerId == cid)
                         && (st == null || b.Status == st));
            var total = await q.CountAsync(ct);
            var open  = await q.CountAsync(b => b.Status == BookingStatus.Confirmed, ct);
            result[DivisionCode.Chauffeur] = (total, open);
        }
        // Travel — Segments DepartureAt|CorporateCustomerId
        {
            // A travel booking is dated by its earliest segment departure, computed in the query.
            var q = db.TravelBookings.AsNoTracking()
                .Where(b => b.Segments.Min(s => s.DepartureAt) >= from
                         && b.Segments.Min(s => s.DepartureAt) < to
                         && (cid == null || b.CorporateCustomerId == cid)
                         && (st == null || b.Status == st));
            var total = await q.CountAsync(ct);
            var open  = await q.CountAsync(b => b.Status == BookingStatus.Confirmed, ct);
            result[DivisionCode.Travel] = (total, open);
        }
        // Hotel — Transfers ScheduledAt|CorporateCustomerId
        {
            // A hotel booking is dated by its earliest scheduled transfer.
            var q = db.HotelBookings.AsNoTracking()
                .Where(b => b.Transfers.Min(x => x.ScheduledAt) >= from
                         && b.Transfers.Min(x => x.ScheduledAt) < to
                         && (cid == null || b.CorporateCustomerId == cid)
                         && (st == null || b.Status == st));
            var total = await q.CountAsync(ct);
            var open  = await q.CountAsync(b => b.Status == BookingStatus.Confirmed, ct);
            result[DivisionCode.HotelChauffeur] = (total, open);
        }

        return result;
    }

    /// <summary>
    /// Lists open bookings due in the next 60 days, whatever the dashboard window, division or
    /// booking-status filter. Only the customer filter applies. Each of the four queries loads
    /// every match before the merge trims the list.
    /// </summary>
    private async Task<IReadOnlyList<UpcomingBookingDto>> UpcomingAsync(DashboardFilter f, CancellationToken ct)
    {
        var open = new[] { BookingStatus.Confirmed, BookingStatus.CustomerApprovalPending };
        // Uses UTC now, unlike the Riyadh date used elsewhere in this class.
        var now = DateTime.UtcNow;
        var horizon = now.AddDays(60);
        var cid = f.CustomerId;

        // Auto Rental
        var rentals = await db.RentalBookings.AsNoTracking()
            .Where(b => open.Contains(b.Status))
            .Where(b => b.StartAt >= now && b.StartAt <= horizon)
            .Where(b => cid == null || b.CorporateCustomerId == cid)
            .Select(b => new UpcomingBookingDto(
                DivisionCode.AutoRental,
                b.Id,
                b.BookingNumber,
                b.CorporateCustomer.NameEn,
                b.StartAt,
                b.PickupLocation,
                b.Status))
            .ToListAsync(ct);

        // Chauffeur
        var chauffeurs = await db.ChauffeurBookings.AsNoTracking()
            .Where(b => open.Contains(b.Status))
            .Where(b => b.PickupAt >= now && b.PickupAt <= horizon)
            .Where(b => cid == null || b.CorporateCustomerId == cid)
            .Select(b => new UpcomingBookingDto(
                DivisionCode.Chauffeur,
                b.Id,
                b.BookingNumber,
                b.CorporateCustomer.NameEn,
                b.PickupAt,
                b.PickupLocation,
                b.Status))
            .ToListAsync(ct);

        // Travel
        var travels = await db.TravelBookings.AsNoTracking()
            .Where(b => open.Contains(b.Status))
            .Where(b => b.Segments.Min(s => s.DepartureAt) >= now && b.Segments.Min(s => s.DepartureAt) <= horizon)
            .Where(b => cid == null || b.CorporateCustomerId == cid)
            .Select(b => new UpcomingBookingDto(
                DivisionCode.Travel,
                b.Id,
                b.BookingNumber,
                b.CorporateCustomer.NameEn,
                b.Segments.Min(s => s.DepartureAt),
                "PNR " + b.Pnr,
                b.Status))
            .ToListAsync(ct);

        // Hotel
        var hotels = await db.HotelBookings.AsNoTracking()
            .Where(b => open.Contains(b.Status))
            .Where(b => b.Transfers.Min(x => x.ScheduledAt) >= now && b.Transfers.Min(x => x.ScheduledAt) <= horizon)
            .Where(b => cid == null || b.CorporateCustomerId == cid)
            .Select(b => new UpcomingBookingDto(
                DivisionCode.HotelChauffeur,
                b.Id,
                b.BookingNumber,
                b.CorporateCustomer.NameEn,
                b.Transfers.Min(x => x.ScheduledAt),
                b.Hotel.NameEn,
                b.Status))
            .ToListAsync(ct);

        // The four lists are merged in memory, sorted by scheduled time across divisions, and cut
        // to the earliest 12.
        return rentals.Concat(chauffeurs).Concat(travels).Concat(hotels)
                      .OrderBy(u => u.ScheduledAt).Take(12).ToList();
    }

    /// <summary>
    /// Builds twelve monthly points starting five months before the current month, so the current
    /// month is the sixth point and six future months follow. When today is in month 7, the series
    /// runs from month 2 through month 1 of the next year.
    /// </summary>
    private static async Task<IReadOnlyList<MonthlyPointDto>> MonthlySeriesAsync(
        IQueryable<Domain.Entities.Operations.ServiceTransaction> tx,
        DateOnly today,
        IReadOnlyList<Domain.Entities.Operations.BusinessDivision> divisions,
        CancellationToken ct)
    {
        var startMonth = new DateOnly(today.Year, today.Month, 1).AddMonths(-5);
        var endMonth = startMonth.AddMonths(12);
        var s = startMonth.ToDateTime(TimeOnly.MinValue);
        var e = endMonth.ToDateTime(TimeOnly.MinValue);

        // Grouping by year, month and division happens in the database, which keeps the in-memory
        // work small.
        var raw = await tx
            .Where(t => t.ServiceDate >= s && t.ServiceDate < e)
            .GroupBy(t => new { t.ServiceDate.Year, t.ServiceDate.Month, t.BusinessDivisionId })
            .Select(g => new
            {
                g.Key.Year, g.Key.Month, g.Key.BusinessDivisionId,
                Revenue = g.Sum(t => t.TaxableAmount)
            })
            .ToListAsync(ct);

        // Maps each division id to its code, so raw rows can be summed by code.
        var codeById = divisions.ToDictionary(d => d.Id, d => d.Code);

        var result = new List<MonthlyPointDto>();
        // Emits a point for every month in the range, including months with no revenue.
        for (var m = startMonth; m < endMonth; m = m.AddMonths(1))
        {
            // The local function captures the loop's month and filters raw in memory; a month or
            // code with no rows sums to 0.
            decimal Sum(DivisionCode c) => raw
                .Where(r => r.Year == m.Year && r.Month == m.Month
                         && codeById.GetValueOrDefault(r.BusinessDivisionId) == c)
                .Sum(r => r.Revenue);

            var rental = Sum(DivisionCode.AutoRental);
            var chauf = Sum(DivisionCode.Chauffeur);
            var travel = Sum(DivisionCode.Travel);
            var hotel = Sum(DivisionCode.HotelChauffeur);

            // The label uses the invariant culture so month names do not follow the server locale,
            // and the total is the sum of the four division figures.
            result.Add(new MonthlyPointDto(
                m.Year,
                m.Month,
                m.ToString("MMM yyyy", System.Globalization.CultureInfo.InvariantCulture),
                rental,
                chauf,
                travel,
                hotel,
                rental + chauf + travel + hotel));
        }

        return result;
    }
}
