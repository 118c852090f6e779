/*
 * Serves the travel desk's flight bookings. It reads them as lists and detail views, and it
 * changes them through the TravelBooking domain methods. Reads use untracked queries. Writes go
 * through Load, which returns a tracked booking with its customer, charges, passengers and
 * segments, then call a domain method and SaveChangesAsync. Creation and cancellation run inside
 * uow.ExecuteInTransactionAsync. Completion and billing are handed to the injected completion
 * service and transaction factory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Travel;

public sealed class TravelService(IApplicationDbContext db, IUnitOfWork uow, IDocumentNumberGenerator numbers,
    IServiceCompletionService completion, IStatusHistoryQueries history, IServiceTransactionFactory factory,
    ICurrentUser user, IClock clock, FluentValidation.IValidator<CreateTravelRequest> validator,
    FluentValidation.IValidator<ChargeRequest> chargeValidator) : ITravelService
{
    /// <summary>
    /// Builds each airline's display label as the IATA code, an en dash and the English name, and
    /// sorts by English name rather than by code.
    /// </summary>
    public async Task<IReadOnlyList<LookupDto>> AirlinesAsync(CancellationToken ct = default) =>
        await db.Airlines.AsNoTracking().OrderBy(a => a.NameEn).Select(a => new LookupDto(a.Id, a.IataCode + " – " + a.NameEn, a.NameAr, a.IataCode)).ToListAsync(ct);

    public Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter f, CancellationToken ct = default)
    {
        var q = db.TravelBookings.AsNoTracking();
        if (f.CustomerId is not null) q = q.Where(b => b.CorporateCustomerId == f.CustomerId);
        if (f.Status is not null) q = q.Where(b => b.Status == f.Status);
        // Date filters look only at the booking's earliest segment departure, so a booking matches
        // From when its first flight leaves on or after midnight of that day.
        if (f.From is not null) { var from = f.From.Value.ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.Segments.Min(s => s.DepartureAt) >= from); }
        // The To filter includes the whole of the To day: it adds one day and uses strict
        // less-than, so any departure before midnight at the end of To passes.
        if (f.To is not null) { var to = f.To.Value.AddDays(1).ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.Segments.Min(s => s.DepartureAt) < to); }
        if (!string.IsNullOrWhiteSpace(f.Search)) q = q.Where(b => b.BookingNumber.Contains(f.Search) || b.Pnr.Contains(f.Search) || b.CorporateCustomer.NameEn.Contains(f.Search));
        // The list amount is the sum over charges of Quantity times UnitPrice minus
        // DiscountAmount, with no tax term. For example, 2 × 100 − 10 gives 190. The date shown is
        // the earliest departure, while the route comes from the lowest SequenceNumber segment.
        // Those two can come from different segments.
        return q.OrderByDescending(b => b.Id).Select(b => new BookingListItemDto(b.Id, b.BookingNumber, b.CorporateCustomerId, b.CorporateCustomer.NameEn, DivisionCode.Travel, b.Segments.OrderBy(s => s.DepartureAt).Select(s => s.DepartureAt).FirstOrDefault(), "PNR " + b.Pnr + " · " + b.Segments.OrderBy(s => s.SequenceNumber).Select(s => s.OriginAirport + "-" + s.DestinationAirport).FirstOrDefault() + " · " + b.Passengers.Count + " pax", b.Status,
            b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount), b.ServiceTransactionId, b.IsDemoData)).ToPagedAsync(f, ct);
    }

    public async Task<TravelDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        // Split query avoids one wide joined result across the several collection includes. A
        // missing id raises NotFoundException.
        var b = await db.TravelBookings.AsNoTracking().AsSplitQuery()
            .Include(x => x.CorporateCustomer).Include(x => x.Passengers).Include(x => x.Charges).Include(x => x.Segments).ThenInclude(s => s.Airline)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException(nameof(TravelBooking), id);

        // Without this permission, each passport number is masked to its last three characters and
        // its expiry is returned as null. The negated flag tells the caller the data was hidden.
        bool canSee = user.HasPermission("Travel.ViewPassport");
        return new TravelDetailDto(b.Id, b.BookingNumber, b.CorporateCustomerId, b.CorporateCustomer.NameEn, b.Pnr, b.TripType,
            b.Status, b.TicketedAt, b.CustomerReference, b.Notes, b.RefundStatus, b.RefundAmount, b.RefundReference,
            b.ServiceTransactionId, !canSee,
            b.Passengers.Select(p => new PassengerDto(p.Id, p.FullName, canSee ? p.PassportNumber : Mask(p.PassportNumber), canSee ? p.PassportExpiry : null, p.Nationality, p.TicketNumber, p.Mobile)).ToList(),
            b.Segments.OrderBy(s => s.SequenceNumber).Select(s => new SegmentDto(s.SequenceNumber, s.Airline.NameEn, s.FlightNumber, s.OriginAirport, s.DestinationAirport, s.DepartureAt, s.ArrivalAt, s.CabinClass)).ToList(),
            b.Charges.Select(c => c.ToDto()).ToList(), await history.GetAsync(nameof(TravelBooking), id, ct));
    }

    /// <summary>Mask all but the last three characters (passport).</summary>
    public static string Mask(string? value) => string.IsNullOrEmpty(value) ? value! : new string('•', Math.Max(0, value.Length - 3)) + value[^Math.Min(3, value.Length)..];

    public async Task<int> CreateAsync(CreateTravelRequest r, CancellationToken ct = default)
    {
        // Validation runs before the transaction opens, so an invalid request never reserves a
        // document number.
        await validator.ValidateOrThrowAsync(r, ct);
        return await uow.ExecuteInTransactionAsync(async t =>
        {
            var customer = await db.CorporateCustomers.FindAsync([r.CustomerId], t) ?? throw new NotFoundException(nameof(CorporateCustomer), r.CustomerId);
            // The "TRV" number is drawn inside the same transaction as the booking it labels.
            var booking = TravelBooking.Create(await numbers.NextAsync(DocumentTypes.TravelBooking, t), customer, r.Pnr, r.TripType, r.CustomerReference);
            booking.Notes = r.Notes;
            foreach (var p in r.Passengers) booking.AddPassenger(p.FullName, p.PassportNumber, p.PassportExpiry, p.Nationality, p.TicketNumber, p.Mobile);
            // Fetches all referenced airlines in one query keyed by Id. A segment naming an
            // unknown airline throws NotFoundException before anything is saved.
            var airlines = await db.Airlines.Where(a => r.Segments.Select(s => s.AirlineId).Contains(a.Id)).ToDictionaryAsync(a => a.Id, t);
            foreach (var s in r.Segments)
                booking.AddSegment(airlines.TryGetValue(s.AirlineId, out var al) ? al : throw new NotFoundException(nameof(Airline), s.AirlineId),
                    s.FlightNumber, s.OriginAirport, s.DestinationAirport, s.DepartureAt, s.ArrivalAt, s.CabinClass);
            // The fare charge uses the passenger count as its quantity. For example, 3 passengers
            // at 500 each give quantity 3 at unit price 500, with zero discount and the request's
            // tax configuration.
            booking.AddCharge("FARE", "Air fare – PNR " + booking.Pnr, r.Passengers.Count, r.FarePerPassenger, 0m, r.FareTaxConfigurationId);
            // The service fee charge is added only when the fee is positive, and it is given no
            // tax configuration.
            if (r.ServiceFeePerPassenger > 0) booking.AddCharge("SERVICE_FEE", "Travel agency service fee", r.Passengers.Count, r.ServiceFeePerPassenger, 0m);
            db.TravelBookings.Add(booking);
            customer.LogActivity("TravelBooked", $"Travel booking {booking.BookingNumber} PNR {booking.Pnr}.");
            // Saving assigns the generated key that is returned as the new booking's id.
            await db.SaveChangesAsync(t);
            return booking.Id;
        }, ct);
    }

    public async Task AddChargeAsync(int id, ChargeRequest r, CancellationToken ct = default)
    {
        await chargeValidator.ValidateOrThrowAsync(r, ct);
        // Load returns a tracked entity, so whatever AddCharge changes on the booking is written
        // by the following save.
        var b = await Load(id, ct);
        b.AddCharge(r.ChargeType, r.Description, r.Quantity, r.UnitPrice, r.DiscountAmount, r.TaxConfigurationId);
        await db.SaveChangesAsync(ct);
    }

    public async Task TicketAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // The ticket time comes from the injected clock in UTC, which keeps timestamps consistent
        // and lets tests control them.
        b.MarkTicketed(clock.UtcNow);
        await db.SaveChangesAsync(ct);
    }

    public async Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // TicketedAt must be set first. Completing an unticketed booking fails with the
        // "Travel.NotTicketed" rule.
        if (b.TicketedAt is null) throw new BusinessRuleException("Travel.NotTicketed", "Issue the ticket before completing the travel service.");
        var tx = await completion.CompleteAsync(b, ct);
        return b.ToCompletion(tx);
    }

    public Task<CompletionResultDto?> CancelAsync(int id, decimal cancellationFee, string? reason, CancellationToken ct = default) =>
        uow.ExecuteInTransactionAsync(async t =>
        {
            var b = await Load(id, t);
            b.CancelWithFee(cancellationFee, reason, clock.UtcNow);
            // Returns null unless CancelWithFee leaves the booking in Completed status. Only that
            // path produces a service transaction.
            if (b.Status != BookingStatus.Completed) { await db.SaveChangesAsync(t); return null; }
            var tx = await factory.CreateFromBookingAsync(b, t);
            // The first save must happen before linking, because LinkServiceTransaction needs the
            // transaction's database Id. Both saves share the one transaction.
            await db.SaveChangesAsync(t);                       // give the tx its Id
            b.LinkServiceTransaction(tx.Id);
            await db.SaveChangesAsync(t);
            return b.ToCompletion(tx);
        }, ct);

    public async Task RequestRefundAsync(int id, decimal amount, string? reference, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // Records the refund request only. Neither a transaction nor a ledger entry is created
        // here.
        b.RequestRefund(amount, reference);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Loads the booking as tracked, with customer, charges, passengers and segments, but not each
    /// segment's Airline. It throws NotFoundException when the id is missing.
    /// </summary>
    private async Task<TravelBooking> Load(int id, CancellationToken ct) =>
        await db.TravelBookings.Include(b => b.CorporateCustomer).Include(b => b.Charges).Include(b => b.Passengers).Include(b => b.Segments)
            .FirstOrDefaultAsync(b => b.Id == id, ct) ?? throw new NotFoundException(nameof(TravelBooking), id);
}
