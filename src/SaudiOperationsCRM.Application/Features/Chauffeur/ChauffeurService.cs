/*
 * Runs the chauffeur booking lifecycle for corporate customers: listing and detail queries,
 * creation, driver and vehicle assignment, charges, start, completion and cancellation. Reads for
 * display use no-tracking queries. Writes go through `Load`, which returns a tracked booking with
 * its charges, assignments and customer, then call domain methods on `ChauffeurBooking` and save
 * through the context. Creation and assignment run inside `uow.ExecuteInTransactionAsync`. The
 * scheduler's reservations for a booking are keyed by "ChauffeurBooking" and the booking Id, and
 * they are released, checked and reserved again in a fixed order.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Chauffeur;

public sealed class ChauffeurService : IChauffeurService
{
    private IApplicationDbContext db;
    private IUnitOfWork uow;
    private IDocumentNumberGenerator numbers;
    private IResourceScheduler scheduler;
    private IServiceCompletionService completion;
    private IStatusHistoryQueries history;
    private IClock clock;
    private IValidator<CreateChauffeurRequest> validator;
    private IValidator<ChargeRequest> chargeValidator;
    public ChauffeurService(IApplicationDbContext db, IUnitOfWork uow, IDocumentNumberGenerator numbers, IResourceScheduler scheduler, IServiceCompletionService completion, IStatusHistoryQueries history, IClock clock, IValidator<CreateChauffeurRequest> validator, IValidator<ChargeRequest> chargeValidator)
    {
        this.db = db; this.uow = uow; this.numbers = numbers; this.scheduler = scheduler; this.completion = completion; this.history = history; this.clock = clock; this.validator = validator; this.chargeValidator = chargeValidator;
    }

    /// <summary>
    /// All supplied filters combine with AND. Results are ordered by latest pickup first and paged
    /// by `ToPagedAsync` using the same filter object.
    /// </summary>
    public Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter f, CancellationToken ct = default)
    {
        var q = db.ChauffeurBookings.AsNoTracking();
        if (f.CustomerId.HasValue) q = q.Where(b => b.CorporateCustomerId == f.CustomerId);
        if (f.Status.HasValue) q = q.Where(b => b.Status == f.Status);
        // `From` is inclusive from midnight of that day.
        if (f.From.HasValue) { var from = f.From.Value.ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.PickupAt >= from); }
        // `To` is made exclusive at the next midnight so the whole `To` day is included; for
        // example, `To` = 2 May keeps pickups before 3 May 00:00.
        if (f.To.HasValue) { var to = f.To.Value.AddDays(1).ToDateTime(TimeOnly.MinValue); q = q.Where(b => b.PickupAt < to); }
        // Substring match on booking number, passenger name or the customer's English name.
        if (!string.IsNullOrWhiteSpace(f.Search)) q = q.Where(b => b.BookingNumber.Contains(f.Search) || b.PassengerName.Contains(f.Search) || b.CorporateCustomer.NameEn.Contains(f.Search));
        // The listed total is the sum over charges of quantity × unit price − discount; for
        // example, 2 × 150 − 20 gives 280.
        return q.OrderByDescending(b => b.PickupAt)
            .Select(b => new BookingListItemDto(b.Id, b.BookingNumber, b.CorporateCustomerId, b.CorporateCustomer.NameEn, DivisionCode.Chauffeur, b.PickupAt, b.PassengerName + " · " + b.PickupLocation + " → " + b.DropoffLocation, b.Status, b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount), b.ServiceTransactionId, b.IsDemoData))
            .ToPagedAsync(f, ct);
    }

    /// <summary>
    /// Throws `NotFoundException` when the booking is absent. Driver and vehicle fields come from
    /// `ActiveAssignment` and are null when there is none. Status history is fetched by a separate
    /// query.
    /// </summary>
    public async Task<ChauffeurDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        var b = await db.ChauffeurBookings.AsNoTracking().Include(x => x.CorporateCustomer).Include(x => x.Charges).Include(x => x.Assignments).ThenInclude(a => a.Driver).Include(x => x.Assignments).ThenInclude(a => a.Vehicle)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException("ChauffeurBooking", id);
        var asg = b.ActiveAssignment;
        return new ChauffeurDetailDto(b.Id, b.BookingNumber, b.CorporateCustomerId, b.CorporateCustomer.NameEn, b.PassengerName, b.PassengerMobile, b.PassengerCount, b.PickupLocation, b.DropoffLocation, b.PickupAt, b.DurationHours, b.ServiceBasis, b.Rate, b.Status, asg?.Driver?.NameEn, asg?.Driver?.NameAr, asg?.Vehicle?.DisplayName, b.CustomerReference, b.Notes, b.ServiceTransactionId, b.Charges.Select(c => c.ToDto()).ToList(), await history.GetAsync("ChauffeurBooking", id, ct));
    }

    public async Task<int> CreateAsync(CreateChauffeurRequest r, CancellationToken ct = default)
    {
        // Validation runs before the transaction, so an invalid request never draws a document
        // number.
        await validator.ValidateOrThrowAsync(r, ct);
        return await uow.ExecuteInTransactionAsync(async t =>
        {
            var customer = await db.CorporateCustomers.FindAsync([r.CustomerId], t) ?? throw new NotFoundException("CorporateCustomer", r.CustomerId);
            var no = await numbers.NextAsync(DocumentTypes.ChauffeurBooking, t);
            var b = ChauffeurBooking.Create(no, customer, r.PassengerName, r.PassengerMobile, r.PassengerCount, r.PickupLocation, r.DropoffLocation, r.PickupAt, r.ServiceBasis, r.DurationHours, r.Rate, r.DiscountAmount);
            // New bookings are confirmed immediately on creation.
            b.CustomerReference = r.CustomerReference; b.Notes = r.Notes; b.Confirm();
            db.ChauffeurBookings.Add(b);
            // The first save gives the booking its Id, which the scheduler release and reserve
            // calls below use as their key.
            await db.SaveChangesAsync(t);
            // Assignment happens only when both a driver and a vehicle are given; one without the
            // other is ignored.
            if (r.DriverId is int d && r.VehicleId is int v) await AssignInternalAsync(b, d, v, t);
            customer.LogActivity("ChauffeurBooked", $"Chauffeur booking {b.BookingNumber} for {r.PassengerName}.");
            // The second save persists the assignment and the customer activity entry.
            await db.SaveChangesAsync(t);
            return b.Id;
        }, ct);
    }

    public Task AssignAsync(int id, int driverId, int vehicleId, CancellationToken ct = default) => uow.ExecuteInTransactionAsync(async t =>
    {
        // Reassignment uses the same path as creation, inside its own transaction.
        var b = await Load(id, t); await AssignInternalAsync(b, driverId, vehicleId, t); await db.SaveChangesAsync(t); return true;
    }, ct);

    /// <summary>
    /// Releases the booking's current reservations and saves before the availability check, so its
    /// own old slot does not count as a conflict. It then assigns and reserves. The caller saves
    /// the new reservation.
    /// </summary>
    private async Task AssignInternalAsync(ChauffeurBooking b, int driverId, int vehicleId, CancellationToken ct)
    {
        var driver = await db.Drivers.FindAsync([driverId], ct) ?? throw new NotFoundException("Driver", driverId);
        var vehicle = await db.Vehicles.FindAsync([vehicleId], ct) ?? throw new NotFoundException("Vehicle", vehicleId);
        await scheduler.ReleaseAsync("ChauffeurBooking", b.Id, ct);
        await db.SaveChangesAsync(ct);
        await scheduler.EnsureAvailableAsync(driver.Id, vehicle.Id, b.PickupAt, b.EstimatedEndAt, "ChauffeurBooking", b.Id, ct);
        b.Assign(driver, vehicle, clock.UtcNow);
        await scheduler.ReserveAsync(DivisionCode.Chauffeur, "ChauffeurBooking", b.Id, b.BookingNumber, driver.Id, vehicle.Id, b.PickupAt, b.EstimatedEndAt, ct);
    }

    public async Task AddChargeAsync(int id, ChargeRequest r, CancellationToken ct = default)
    {
        await chargeValidator.ValidateOrThrowAsync(r, ct);
        // Runs without an explicit transaction; whether a charge is allowed in the current status
        // is decided by `AddCharge`.
        var b = await Load(id, ct);
        b.AddCharge(r.ChargeType, r.Description, r.Quantity, r.UnitPrice, r.DiscountAmount, r.TaxConfigurationId);
        await db.SaveChangesAsync(ct);
    }

    public async Task StartAsync(int id, CancellationToken ct = default) { var b = await Load(id, ct); b.Start(); await db.SaveChangesAsync(ct); }
    /// <summary>
    /// Hands the tracked booking to the completion service; this method does not call
    /// `SaveChangesAsync` itself.
    /// </summary>
    public async Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        var tx = await completion.CompleteAsync(b, ct);
        return b.ToCompletion(tx);
    }
    public async Task CancelAsync(int id, string? reason, CancellationToken ct = default)
    {
        // The domain `Cancel` runs first, so if it throws, no reservations are released.
        var b = await Load(id, ct); b.Cancel(reason, clock.UtcNow);
        await scheduler.ReleaseAsync("ChauffeurBooking", id, ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns a tracked entity for mutation; driver and vehicle navigations on assignments are not
    /// loaded here.
    /// </summary>
    private async Task<ChauffeurBooking> Load(int id, CancellationToken ct) =>
        await db.ChauffeurBookings.Include(b => b.Charges).Include(b => b.Assignments).Include(b => b.CorporateCustomer).FirstOrDefaultAsync(b => b.Id == id, ct) ?? throw new NotFoundException("ChauffeurBooking", id);
}
