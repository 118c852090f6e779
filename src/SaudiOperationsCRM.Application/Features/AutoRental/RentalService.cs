/*
 * Handles the whole life of a rental booking, from listing and detail views through creation,
 * charges, agreement, start, completion and cancellation. Reads for listing and detail use
 * untracked queries and project into DTOs. Every change after creation goes through Load, which
 * tracks the booking with its charges, agreement, vehicle, vehicle category and customer. The
 * booking entity's own methods then apply the status rules before the changes are saved. Creation
 * is the only path that reserves the vehicle's schedule, and cancellation releases that
 * reservation under the same entity name and id.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.AutoRental;

public sealed class RentalService : IRentalService
{
    private readonly IApplicationDbContext _db;
    private readonly IUnitOfWork _uow;
    private readonly IDocumentNumberGenerator _numbers;
    private readonly IResourceScheduler _scheduler;
    private readonly IServiceCompletionService _completion;
    private readonly IStatusHistoryQueries _history;
    private readonly IClock _clock;
    private readonly IValidator<CreateRentalRequest> _validator;
    private readonly IValidator<ChargeRequest> _chargeValidator;

    /// <summary>
    /// This text is copied onto each agreement when IssueAgreementAsync runs, and GetAsync reads it
    /// back from the agreement, so editing it changes only agreements issued later.
    /// </summary>
    public const string AgreementTerms = "Standard corporate rental terms: vehicle returned with the same fuel level; traffic violations (Saher) are charged to the customer; comprehensive insurance included.";

    public RentalService(IApplicationDbContext db, IUnitOfWork uow, IDocumentNumberGenerator numbers,
        IResourceScheduler scheduler, IServiceCompletionService completion, IStatusHistoryQueries history,
        IClock clock, IValidator<CreateRentalRequest> validator, IValidator<ChargeRequest> chargeValidator)
    {
        _db = db; _uow = uow; _numbers = numbers; _scheduler = scheduler; _completion = completion;
        _history = history; _clock = clock; _validator = validator; _chargeValidator = chargeValidator;
    }

    public Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter f, CancellationToken ct = default)
    {
        IQueryable<RentalBooking> q = _db.RentalBookings.AsNoTracking();
        if (f.CustomerId != null) q = q.Where(b => b.CorporateCustomerId == f.CustomerId);
        if (f.Status != null) q = q.Where(b => b.Status == f.Status);
        if (f.From is { } fromDate)
        {
            // The From date is inclusive: it becomes midnight at the start of that day.
            var from = fromDate.ToDateTime(TimeOnly.MinValue);
            q = q.Where(b => b.StartAt >= from);
        }
        if (f.To is { } toDate)
        {
            // The To date also covers its whole day: To = 10 March becomes StartAt < 11 March
            // 00:00, so a booking starting at 23:30 on 10 March is still listed.
            var to = toDate.AddDays(1).ToDateTime(TimeOnly.MinValue);
            q = q.Where(b => b.StartAt < to);
        }
        // Search is a substring match on the booking number, the customer's English name or the
        // vehicle plate; any one of them is enough.
        if (!string.IsNullOrWhiteSpace(f.Search))
            q = q.Where(b => b.BookingNumber.Contains(f.Search)
                || b.CorporateCustomer.NameEn.Contains(f.Search)
                || b.Vehicle.PlateNumber.Contains(f.Search));
        // Results are sorted by newest start before paging. The list total is worked out in the
        // database as the sum of quantity × unit price minus discount over the booking's charges,
        // with no tax added: 3 × 200 − 50 gives 550.
        return q.OrderByDescending(b => b.StartAt)
            .Select(b => new BookingListItemDto(b.Id, b.BookingNumber, b.CorporateCustomerId,
                b.CorporateCustomer.NameEn, DivisionCode.AutoRental, b.StartAt,
                b.Vehicle.Make + " " + b.Vehicle.Model + " · " + b.PickupLocation + " → " + b.DropoffLocation,
                b.Status, b.Charges.Sum(c => c.Quantity * c.UnitPrice - c.DiscountAmount), b.ServiceTransactionId, b.IsDemoData))
            .ToPagedAsync(f, ct);
    }

    public async Task<RentalDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        // An unknown id throws NotFoundException rather than returning null.
        var b = await _db.RentalBookings.AsNoTracking().Include(x => x.CorporateCustomer)
            .Include(x => x.Vehicle).Include(x => x.Charges).Include(x => x.Agreement)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException(nameof(RentalBooking), id);
        // The agreement stays null until IssueAgreementAsync has run, so the detail DTO carries
        // null for it before hand-out.
        var a = b.Agreement;
        return new RentalDetailDto(b.Id, b.BookingNumber, b.CorporateCustomerId, b.CorporateCustomer.NameEn,
            b.VehicleId, b.Vehicle.DisplayName, b.PickupLocation, b.DropoffLocation, b.StartAt, b.EndAt,
            b.RateType, b.RateAmount, b.DurationDays, b.BillableUnits, b.Status, b.CustomerReference, b.Notes,
            b.ServiceTransactionId, b.Charges.Select(c => c.ToDto()).ToList(),
            a is null ? null : new RentalAgreementDto(a.AgreementNumber, a.SignedAt, a.OdometerOut, a.OdometerIn,
                a.FuelLevelOutPercent, a.FuelLevelInPercent, a.Terms),
            await _history.GetAsync(nameof(RentalBooking), id, ct));
    }

    public async Task<int> CreateAsync(CreateRentalRequest r, CancellationToken ct = default)
    {
        // Validation runs before the transaction opens, so an invalid request never starts one.
        await _validator.ValidateOrThrowAsync(r, ct);
        return await _uow.ExecuteInTransactionAsync(async t =>
            {
                var customer = await _db.CorporateCustomers.FindAsync([r.CustomerId], t)
                    ?? throw new NotFoundException(nameof(CorporateCustomer), r.CustomerId);
                var vehicle = await _db.Vehicles.Include(v => v.VehicleCategory).FirstOrDefaultAsync(v => v.Id == r.VehicleId, t)
                    ?? throw new NotFoundException(nameof(Vehicle), r.VehicleId);
                // Vehicle availability for the requested window is checked before a booking number
                // is drawn or anything is added.
                await _scheduler.EnsureAvailableAsync(null, vehicle.Id, r.StartAt, r.EndAt, null, null, t);
                var booking = RentalBooking.Create(await _numbers.NextAsync(DocumentTypes.RentalBooking, t), customer, vehicle, r.PickupLocation,
                    r.DropoffLocation, r.StartAt, r.EndAt, r.RateType, r.NegotiatedRate, r.DiscountAmount);
                booking.CustomerReference = r.CustomerReference; booking.Notes = r.Notes;
                // The optional confirmation is applied before the first save, so the booking is
                // stored already confirmed.
                if (r.Confirm) booking.Confirm();
                _db.RentalBookings.Add(booking);
                // This first save assigns booking.Id, which the reservation below needs. That is
                // why there are two saves, and both sit inside the same transaction callback.
                await _db.SaveChangesAsync(t);
                await _scheduler.ReserveAsync(DivisionCode.AutoRental, nameof(RentalBooking), booking.Id, booking.BookingNumber,
                    driverId: null, vehicleId: vehicle.Id, startAt: r.StartAt, endAt: r.EndAt, ct: t);
                // The activity entry is written on the customer and persisted by the second save.
                customer.LogActivity("RentalBooked", $"Auto rental {booking.BookingNumber} – {vehicle.DisplayName}.");
                await _db.SaveChangesAsync(t);
                return booking.Id;
            }, ct);
    }

    public async Task AddChargeAsync(int id, ChargeRequest r, CancellationToken ct = default)
    {
        await _chargeValidator.ValidateOrThrowAsync(r, ct);
        var b = await Load(id, ct);
        // The charge is added through the entity, which applies its own rules beyond the request
        // validation.
        b.AddCharge(r.ChargeType, r.Description, r.Quantity, r.UnitPrice, r.DiscountAmount, r.TaxConfigurationId);
        await _db.SaveChangesAsync(ct);
    }

    public async Task ConfirmAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct); b.Confirm(); await _db.SaveChangesAsync(ct);
    }

    /// <summary>Issues the rental agreement at hand-out: records pickup odometer and fuel level.</summary>
    public async Task IssueAgreementAsync(int id, int odometerOut, int fuelOutPercent, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        var number = await _numbers.NextAsync(DocumentTypes.RentalAgreement, ct);
        // The signing time comes from the injected clock, and the pickup readings go into the new
        // agreement.
        b.IssueAgreement(number, odometerOut, fuelOutPercent, AgreementTerms, _clock.UtcNow);
        await _db.SaveChangesAsync(ct);
    }

    public async Task StartAsync(int id, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // Start runs before the vehicle is marked OnRent. If the booking refuses to start, the
        // exception is thrown before any change is saved.
        b.Start();
        b.Vehicle.Status = VehicleStatus.OnRent;
        await _db.SaveChangesAsync(ct);
    }

    public async Task<CompletionResultDto> CompleteAsync(int id, int? odometerIn, int? fuelInPercent, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        // Return readings are recorded only when an odometer value is given and an agreement
        // exists; a missing fuel reading defaults to 100 percent.
        if (odometerIn is { } odo && b.Agreement is not null)
        {
            b.RecordReturn(odo, fuelInPercent ?? 100);
            b.Vehicle.CurrentOdometerKm = odo;
        }
        // The vehicle is made Available whether or not readings were supplied.
        b.Vehicle.Status = VehicleStatus.Available;
        // The tracked booking, now carrying the vehicle changes, is handed to the completion
        // service, and the resulting transaction is passed into the returned DTO.
        var txn = await _completion.CompleteAsync(b, ct);
        return b.ToCompletion(txn);
    }

    public async Task CancelAsync(int id, string? reason, CancellationToken ct = default)
    {
        var b = await Load(id, ct);
        b.Cancel(reason, _clock.UtcNow);
        // Only an OnRent vehicle is reset, so any other vehicle status is left as it is.
        if (b.Vehicle.Status == VehicleStatus.OnRent) b.Vehicle.Status = VehicleStatus.Available;
        await _scheduler.ReleaseAsync(nameof(RentalBooking), id, ct);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// This tracked graph serves every method that changes a booking, so changes to its charges,
    /// agreement and vehicle are saved along with the booking.
    /// </summary>
    private async Task<RentalBooking> Load(int id, CancellationToken ct) =>
        await _db.RentalBookings.Include(b => b.Charges).Include(b => b.Agreement)
            .Include(b => b.Vehicle).ThenInclude(v => v.VehicleCategory).Include(b => b.CorporateCustomer)
            .FirstOrDefaultAsync(b => b.Id == id, ct) ?? throw new NotFoundException(nameof(RentalBooking), id);
}
