/*
 * Runs the hotel chauffeur desk's partner hotels and bookings on top of the EF Core context. Read
 * methods project straight to DTOs without tracking. Write methods load a tracked booking through
 * Load, call a domain method on it and then save. Booking creation and transfer assignment run
 * inside a unit-of-work transaction, so number generation, availability checks, reservations and
 * saves share one transaction token. Driver and vehicle clashes are tracked by the resource
 * scheduler, keyed by the "HotelBookingTransfer" type and the transfer id.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

public sealed class HotelService(IApplicationDbContext db, IUnitOfWork uow, IDocumentNumberGenerator numbers,
    IResourceScheduler scheduler, IServiceCompletionService completion, IStatusHistoryQueries history,
    IClock clock, IValidator<CreateHotelBookingRequest> validator, IValidator<ChargeRequest> chargeValidator) : IHotelService
{
    /// <summary>
    /// Every assigned transfer blocks its driver and vehicle from ScheduledAt to two hours later,
    /// so a 09:00 pickup holds both until 11:00.
    /// </summary>
    private static readonly TimeSpan TransferWindow = TimeSpan.FromHours(2);

    // Hotels
    public async Task<IReadOnlyList<HotelDto>> HotelsAsync(CancellationToken ct = default) =>
        await db.Hotels.AsNoTracking().OrderBy(h => h.NameEn)
            .Select(h => new HotelDto(h.Id, h.NameEn, h.NameAr, h.City, h.District, h.Address,
                h.ContactPerson, h.Phone, h.Email, h.StarRating, h.CorporateCustomerId,
                h.CorporateCustomer.NameEn, h.IsDemoData)).ToListAsync(ct);

    public async Task<IReadOnlyList<LookupDto>> HotelLookupAsync(CancellationToken ct = default) =>
        await db.Hotels.AsNoTracking().OrderBy(h => h.NameEn)
            .Select(h => new LookupDto(h.Id, h.NameEn, h.NameAr, h.District)).ToListAsync(ct);

    public async Task<int> CreateHotelAsync(HotelRequest r, CancellationToken ct = default)
    {
        // Star rating is clamped rather than rejected, so 0 is stored as 1 and 7 is stored as 5.
        var h = new Domain.Entities.HotelChauffeur.Hotel
        {
            NameEn = Guard.NotEmpty(r.NameEn, "Name"), NameAr = Guard.NotEmpty(r.NameAr, "Arabic name"),
            City = r.City, District = r.District, Address = r.Address, ContactPerson = r.ContactPerson,
            Phone = r.Phone, Email = r.Email, StarRating = Math.Clamp(r.StarRating, 1, 5),
            CorporateCustomerId = r.BillingCustomerId
        };
        db.Hotels.Add(h);
        // The hotel only receives its generated Id from this save, which is why the Id is read
        // afterwards.
        await db.SaveChangesAsync(ct);
        return h.Id;
    }

    // Bookings
    public Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter f, CancellationToken ct = default)
    {
        var q = db.HotelBookings.AsNoTracking();
        if (f.CustomerId is not null) q = q.Where(b => b.CorporateCustomerId == f.CustomerId);
        if (f.Status.HasValue) q = q.Where(b => b.Status == f.Status);
        // Date filters compare against the booking's earliest transfer time, not against a booking
        // date.
        if (f.From is { } fr) { DateTime from = fr.ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.Transfers.Min(t => t.ScheduledAt) >= from); }
        // The To date is inclusive, because it becomes "before midnight of the next day", so To =
        // 10th keeps transfers up to 23:59 on the 10th.
        if (f.To is { } to) { DateTime toD = to.AddDays(1).ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.Transfers.Min(t => t.ScheduledAt) < toD); }
        if (!string.IsNullOrWhiteSpace(f.Search)) q = q.Where(b => b.BookingNumber.Contains(f.Search)
            || b.Hotel.NameEn.Contains(f.Search) || b.CorporateCustomer.NameEn.Contains(f.Search));

        // Newest bookings come first by Id, and the shown date is the earliest transfer. The total
        // is each charge's quantity × unit price minus its discount, so charges of 2 × 100 − 10
        // and 1 × 50 − 0 give 240, with no tax added.
        return q.OrderByDescending(b => b.Id)
            .Select(b => new BookingListItemDto(b.Id, b.BookingNumber, b.CorporateCustomerId,
                b.CorporateCustomer.NameEn, DivisionCode.HotelChauffeur, b.Transfers.OrderBy(t => t.ScheduledAt).Select(t => t.ScheduledAt).FirstOrDefault(),
                b.Hotel.NameEn + " · " + b.Transfers.Count + " transfer(s)", b.Status,
                b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount), b.ServiceTransactionId, b.IsDemoData))
            .ToPagedAsync(f, ct);
    }

    public async Task<HotelBookingDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        // Split query loads each included collection in its own SQL query instead of one wide join
        // across guests, charges and transfers.
        var b = await db.HotelBookings.AsNoTracking().AsSplitQuery()
            .Include(x => x.Hotel).Include(x => x.CorporateCustomer)
            .Include(x => x.Guests).Include(x => x.Charges)
            .Include(x => x.Transfers).ThenInclude(t => t.Guest).Include(x => x.Transfers).ThenInclude(t => t.Driver).Include(x => x.Transfers).ThenInclude(t => t.Vehicle)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException(nameof(HotelBooking), id);

        var guests = b.Guests.Select(g => new GuestDto(g.Id, g.FullName, g.Mobile, g.RoomNumber, g.ReferenceNumber)).ToList();
        var transfers = b.Transfers.OrderBy(t => t.ScheduledAt).Select(t => new TransferDto(t.Id, t.TransferType,
            t.PickupLocation, t.DropoffLocation, t.ScheduledAt, t.FlightNumber, t.Guest?.FullName,
            t.Driver?.NameEn, t.Vehicle?.DisplayName, t.Price, t.Status)).ToList();
        var charges = b.Charges.Select(c => c.ToDto()).ToList();
        // Status history is looked up by the "HotelBooking" entity name together with the booking
        // id.
        var statusHistory = await history.GetAsync("HotelBooking", id, ct);
        return new HotelBookingDetailDto(b.Id, b.BookingNumber, b.HotelId, b.Hotel.NameEn, b.CorporateCustomerId,
            b.CorporateCustomer.NameEn, b.ConfirmationNumber, b.Status, b.CustomerReference, b.Notes,
            b.ServiceTransactionId, guests, transfers, charges, statusHistory);
    }

    public async Task<int> CreateAsync(CreateHotelBookingRequest r, CancellationToken ct = default)
    {
        // Validation runs before the transaction opens, so an invalid request never starts one.
        await validator.ValidateOrThrowAsync(r, ct);
        return await uow.ExecuteInTransactionAsync(async t =>
        {
            Domain.Entities.HotelChauffeur.Hotel hotel = await db.Hotels.FindAsync([r.HotelId], t)
                ?? throw new NotFoundException(nameof(Domain.Entities.HotelChauffeur.Hotel), r.HotelId);
            // The billing account is the request's customer if given, otherwise the hotel's linked
            // corporate account; if neither exists, the booking is refused.
            int customerId = r.BillingCustomerId ?? hotel.CorporateCustomerId
                ?? throw new BusinessRuleException("Hotel.NoBillingAccount",
                    "Select a billing customer or link the hotel to a corporate account.");
            CorporateCustomer customer = await db.CorporateCustomers.FindAsync([customerId], t)
                ?? throw new NotFoundException(nameof(CorporateCustomer), customerId);
            // The booking number is drawn with the transaction's token, inside the same unit of
            // work that saves the booking.
            string number = await numbers.NextAsync(DocumentTypes.HotelBooking, t);
            var booking = HotelBooking.Create(number, customer, hotel, r.CustomerReference);
            booking.Notes = r.Notes;
            // Guests are created first and kept in request order, so that transfers can point at
            // them by index.
            var guests = r.Guests.Select(g => booking.AddGuest(g.FullName, g.Mobile, g.RoomNumber, g.ReferenceNumber)).ToList();
            foreach (TransferRequest tr in r.Transfers)
                booking.AddTransfer(tr.TransferType, tr.PickupLocation, tr.DropoffLocation, tr.ScheduledAt, tr.FlightNumber,
                    tr.Price, tr.GuestIndex is { } gi && gi >= 0 && gi < guests.Count ? guests[gi] : guests.FirstOrDefault());
            db.HotelBookings.Add(booking);
            // The activity entry is saved by the same SaveChanges as the booking.
            customer.LogActivity("HotelTransferBooked", $"Hotel chauffeur booking {booking.BookingNumber} – {hotel.NameEn}.");
            await db.SaveChangesAsync(t);
            return booking.Id;
        }, ct);
    }

    public async Task ConfirmAsync(int id, string confirmationNumber, CancellationToken ct = default)
    {
        // Load returns a tracked entity, so the state change made by ConfirmWith is written by the
        // following save.
        var b = await Load(id, ct);
        b.ConfirmWith(confirmationNumber, clock.UtcNow);
        await db.SaveChangesAsync(ct);
    }

    public Task AssignTransferAsync(int id, int transferId, int driverId, int vehicleId, CancellationToken ct = default) =>
        uow.ExecuteInTransactionAsync(async t =>
        {
            var b = await Load(id, t);
            HotelTransfer tr = b.Transfers.FirstOrDefault(x => x.Id == transferId)
                ?? throw new NotFoundException(nameof(HotelTransfer), transferId);
            var d = await db.Drivers.FindAsync([driverId], t) ?? throw new NotFoundException(nameof(Domain.Entities.Chauffeur.Driver), driverId);
            var v = await db.Vehicles.FindAsync([vehicleId], t) ?? throw new NotFoundException(nameof(Domain.Entities.AutoRental.Vehicle), vehicleId);
            const string type = "HotelBookingTransfer";
            // Any earlier reservation for this transfer is released and saved before the
            // availability check, so reassigning a transfer does not clash with its own old slot.
            await scheduler.ReleaseAsync(type, tr.Id, t);
            await db.SaveChangesAsync(t);
            // The check runs before the domain assignment and the new reservation, so a clash
            // throws before the booking or the scheduler is changed again.
            await scheduler.EnsureAvailableAsync(d.Id, v.Id, tr.ScheduledAt, tr.ScheduledAt + TransferWindow, type, tr.Id, t);
            b.AssignTransfer(tr, d, v);
            await scheduler.ReserveAsync(DivisionCode.HotelChauffeur, type, tr.Id, b.BookingNumber, d.Id, v.Id,
                tr.ScheduledAt, tr.ScheduledAt + TransferWindow, t);
            await db.SaveChangesAsync(t);
            // The true only fills the callback's result; callers receive a plain Task.
            return true;
        }, ct);

    public async Task AddChargeAsync(int id, ChargeRequest r, CancellationToken ct = default)
    {
        // The charge is validated before the booking is loaded, so a bad request costs no database
        // read.
        await chargeValidator.ValidateOrThrowAsync(r, ct);
        var b = await Load(id, ct);
        b.AddCharge(r.ChargeType, r.Description, r.Quantity, r.UnitPrice, r.DiscountAmount, r.TaxConfigurationId);
        await db.SaveChangesAsync(ct);
    }

    public async Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // The completion service turns the loaded booking into a billing transaction, and the
        // result maps both the booking and that transaction.
        var tx = await completion.CompleteAsync(b, ct);
        return BookingMappings.ToCompletion(b, tx);
    }

    public async Task CancelAsync(int id, string? reason, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // The domain cancel runs first, so a booking that may not be cancelled throws before any
        // reservation is released. Then every transfer's slot is released, including transfers
        // that were never assigned, and all of it is saved together.
        b.Cancel(reason, clock.UtcNow);
        foreach (HotelTransfer t in b.Transfers) await scheduler.ReleaseAsync("HotelBookingTransfer", t.Id, ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Tracked loading with every collection that the domain methods above read or change:
    /// transfers for assignment and release, and charges for completion.
    /// </summary>
    private async Task<HotelBooking> Load(int id, CancellationToken ct) =>
        await db.HotelBookings.Include(b => b.CorporateCustomer).Include(b => b.Hotel)
            .Include(b => b.Guests).Include(b => b.Transfers).Include(b => b.Charges)
            .FirstOrDefaultAsync(b => b.Id == id, ct) ?? throw new NotFoundException(nameof(HotelBooking), id);
}
