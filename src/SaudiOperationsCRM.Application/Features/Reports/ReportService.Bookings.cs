/*
 * Queries the bookings of each selected division within a date window, optionally for one
 * corporate customer only, and turns them into seven-cell object rows. It then merges all rows and
 * sorts them in memory into one report table. Each division block runs its own awaited query in
 * turn and appends to the same row list, so a null division runs all four queries. Net amounts are
 * summed in the database, one total per booking, from its charge lines.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

/// <summary>
/// Booking report analytics service.
/// Provides division filtering and date/customer filtering, and materialized joins
/// with calculated net amounts of services.
/// </summary>
public sealed partial class ReportService : IReportService
{
    /// <summary>
    /// Row cells are positional, and the cell at index 2 must stay a DateTime because the final
    /// sort casts it.
    /// </summary>
    public async Task<ReportTable> BookingsAsync(ReportRequest r, DivisionCode? division, CancellationToken ct)
    {
        // s is used as an inclusive lower bound and e as an exclusive upper one, so a booking
        // dated exactly at e is left out.
        DateTime s = RangeStart(r), e = RangeEnd(r);
        // When CustomerId is null, the cid == null branch in each query turns off the customer
        // filter.
        int? cid = r.CustomerId;
        List<object[]> rows = new();

        if (division is null || division == DivisionCode.AutoRental)
        {
            // Each charge line adds its quantity times unit price minus its own discount: for
            // example, 2 × 100 − 20 gives 180 for that line.
            var items = await db.RentalBookings.AsNoTracking()
                .Where(b => b.StartAt >= s && b.StartAt < e &&
                            (cid == null || b.CorporateCustomerId == cid))
                .Select(b => new
                {
                    b.BookingNumber, b.StartAt, Customer = b.CorporateCustomer.NameEn,
                    Details = b.Vehicle.Make + " " + b.Vehicle.Model + " " + b.PickupLocation, b.Status,
                    Net = b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount)
                })
                .ToListAsync(ct);
            // Status becomes text only after the rows are loaded, which gives the enum member
            // name.
            rows.AddRange(items.Select(x => new object[]
                { "Auto Rental", x.BookingNumber, x.StartAt, x.Customer, x.Details, x.Status.ToString(), x.Net }));
        }

        if (division is null || division == DivisionCode.Chauffeur)
        {
            var items = await db.ChauffeurBookings.AsNoTracking()
                .Where(b => b.PickupAt >= s && b.PickupAt < e &&
                            (cid == null || b.CorporateCustomerId == cid))
                .Select(b => new
                {
                    b.BookingNumber, b.PickupAt, Customer = b.CorporateCustomer.NameEn,
                    Details = b.PassengerName + " · " + b.PickupLocation, b.Status,
                    Net = b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount)
                })
                .ToListAsync(ct);
            rows.AddRange(items.Select(x => new object[]
                { "Chauffeur", x.BookingNumber, x.PickupAt, x.Customer, x.Details, x.Status.ToString(), x.Net }));
        }

        if (division is null || division == DivisionCode.Travel)
        {
            // Travel bookings are dated by their earliest segment departure, and that value drives
            // both the filter and the shown service date.
            var items = await db.TravelBookings.AsNoTracking()
                .Where(b => b.Segments.Min(x => x.DepartureAt) >= s && b.Segments.Min(x => x.DepartureAt) < e &&
                            (cid == null || b.CorporateCustomerId == cid))
                .Select(b => new
                {
                    b.BookingNumber, Dep = b.Segments.Min(x => x.DepartureAt), Customer = b.CorporateCustomer.NameEn,
                    Details = "PNR " + b.Pnr, b.Status,
                    Net = b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount)
                })
                .ToListAsync(ct);
            rows.AddRange(items.Select(x => new object[]
                { "Travel Agency", x.BookingNumber, x.Dep, x.Customer, x.Details, x.Status.ToString(), x.Net }));
        }

        if (division is null || division == DivisionCode.HotelChauffeur)
        {
            // Hotel bookings are dated by their earliest scheduled transfer, and that value is
            // used both to filter and as the shown date.
            var items = await db.HotelBookings.AsNoTracking()
                .Where(b => b.Transfers.Min(x => x.ScheduledAt) >= s && b.Transfers.Min(x => x.ScheduledAt) < e &&
                            (cid == null || b.CorporateCustomerId == cid))
                .Select(b => new
                {
                    b.BookingNumber, At = b.Transfers.Min(x => x.ScheduledAt), Customer = b.CorporateCustomer.NameEn,
                    Details = b.Hotel.NameEn, b.Status,
                    Net = b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount)
                })
                .ToListAsync(ct);
            rows.AddRange(items.Select(x => new object[]
                { "Hotel Chauffeur", x.BookingNumber, x.At, x.Customer, x.Details, x.Status.ToString(), x.Net }));
        }

        // A null division, or any value not listed here, gets the all-divisions title.
        string title = division switch
        {
            DivisionCode.AutoRental => "Auto Rental Report",
            DivisionCode.Chauffeur => "Chauffeur Report",
            DivisionCode.Travel => "Travel Booking Report",
            DivisionCode.HotelChauffeur => "Hotel Chauffeur Report",
            _ => "Booking Report (All Divisions)"
        };

        // OrderBy is stable, so bookings with equal service dates keep the order in which the
        // divisions were added. The flag array has one entry per column and sets only the net
        // amount column.
        return new ReportTable(title, Range(r),
            new[] { "Division", "Booking", "Service date", "Customer", "Details", "Status", "Net amount" },
            rows.OrderBy(x => (DateTime)x[2]).ToList(),
            new[] { false, false, false, false, false, false, true },
            null);
    }
}
