/*
 * Runs the fleet side of the application against one shared database context: vehicle categories,
 * vehicles and drivers. Categories are listed cheapest first, and each one carries a count of the
 * vehicles that use it. Both create methods validate the request, reject duplicates even among
 * rows hidden by query filters, and return the key only after saving. Both availability methods
 * drop anything with an active assignment that overlaps the requested period. The availability
 * check runs as a subquery inside the main query, so each lookup takes one round trip.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Application.Features.Fleet;

public sealed class FleetService : IFleetService
{
    private readonly IApplicationDbContext _db;
    private readonly IValidator<VehicleRequest> _vehicleValidator;
    private readonly IValidator<DriverRequest> _driverValidator;

    public FleetService(IApplicationDbContext db, IValidator<VehicleRequest> vehicleValidator, IValidator<DriverRequest> driverValidator)
    {
        _db = db;
        _vehicleValidator = vehicleValidator;
        _driverValidator = driverValidator;
    }

    // categories
    public async Task<IReadOnlyList<VehicleCategoryDto>> CategoriesAsync(CancellationToken ct = default) =>
        await _db.VehicleCategories.AsNoTracking().OrderBy(c => c.DailyRate)
            .Select(c => new VehicleCategoryDto(c.Id, c.NameEn, c.NameAr, c.DailyRate, c.WeeklyRate, c.MonthlyRate,
                c.SeatingCapacity, _db.Vehicles.Count(v => v.VehicleCategoryId == c.Id))).ToListAsync(ct);

    /// <summary>
    /// Only the daily rate is checked as positive. Weekly rate, monthly rate and seating capacity
    /// are stored as given. Guard.NotEmpty returns the value it checks, which is why it can be
    /// assigned directly.
    /// </summary>
    public async Task<int> CreateCategoryAsync(VehicleCategoryRequest r, CancellationToken ct = default)
    {
        Guard.Positive(r.DailyRate, "Daily rate");
        var c = new VehicleCategory { NameEn = Guard.NotEmpty(r.NameEn, "Name"), NameAr = Guard.NotEmpty(r.NameAr, "Arabic name"),
            DailyRate = r.DailyRate, WeeklyRate = r.WeeklyRate, MonthlyRate = r.MonthlyRate, SeatingCapacity = r.SeatingCapacity };
        _db.VehicleCategories.Add(c);
        await _db.SaveChangesAsync(ct);
        // The Id is read after SaveChangesAsync, once EF Core has filled in the generated key.
        return c.Id;
    }

    // vehicles
    public Task<PagedResult<VehicleDto>> VehiclesAsync(VehicleStatus? status, int? categoryId, PageRequest page, CancellationToken ct = default)
    {
        // Each optional filter is added only when it has a value, so passing null for status and
        // category, with a blank search, pages over every vehicle.
        IQueryable<Vehicle> q = _db.Vehicles.AsNoTracking();
        if (status.HasValue) q = q.Where(v => v.Status == status);
        if (categoryId.HasValue) q = q.Where(v => v.VehicleCategoryId == categoryId);
        if (!string.IsNullOrWhiteSpace(page.Search))
            q = q.Where(v => v.PlateNumber.Contains(page.Search) || v.Make.Contains(page.Search) || v.Model.Contains(page.Search));

        // Each rate prefers the vehicle's own override and falls back to its category. For
        // example, a null DailyRateOverride with a category daily rate of 150 yields 150, while an
        // override of 120 yields 120.
        return q.OrderBy(v => v.PlateNumber).Select(v => new VehicleDto(
            v.Id, v.PlateNumber, v.PlateNumberAr, v.RegistrationNumber, v.RegistrationExpiry, v.Make, v.Model, v.Year, v.Color,
            v.VehicleCategoryId, v.VehicleCategory.NameEn, v.Status,
            v.DailyRateOverride ?? v.VehicleCategory.DailyRate, v.WeeklyRateOverride ?? v.VehicleCategory.WeeklyRate,
            v.MonthlyRateOverride ?? v.VehicleCategory.MonthlyRate,
            v.CurrentOdometerKm, v.IsChauffeurFleet, v.IsDemoData))
            .ToPagedAsync(page, ct);
    }

    public async Task<int> CreateVehicleAsync(VehicleRequest r, CancellationToken ct = default)
    {
        await _vehicleValidator.ValidateOrThrowAsync(r, ct);
        // IgnoreQueryFilters makes rows hidden by global filters count as duplicates too. The
        // plate is compared in the form it is stored in.
        var plate = r.PlateNumber.Trim().ToUpperInvariant();
        if (await _db.Vehicles.IgnoreQueryFilters().AnyAsync(v => v.PlateNumber == plate, ct))
            throw new BusinessRuleException("Vehicle.Duplicate", $"Plate {plate} already exists.");

        // The plate is stored trimmed and upper-cased. Status is not set here, so it keeps the
        // entity's default.
        var v = new Vehicle
        {
            PlateNumber = plate, PlateNumberAr = r.PlateNumberAr,
            RegistrationNumber = r.RegistrationNumber, RegistrationExpiry = r.RegistrationExpiry,
            Make = r.Make, Model = r.Model, Year = r.Year, Color = r.Color, VehicleCategoryId = r.VehicleCategoryId,
            DailyRateOverride = r.DailyRateOverride, WeeklyRateOverride = r.WeeklyRateOverride, MonthlyRateOverride = r.MonthlyRateOverride,
            CurrentOdometerKm = r.OdometerKm, IsChauffeurFleet = r.IsChauffeurFleet
        };
        _db.Vehicles.Add(v);
        await _db.SaveChangesAsync(ct);
        return v.Id;
    }

    public async Task SetVehicleStatusAsync(int id, VehicleStatus status, CancellationToken ct = default)
    {
        // FindAsync returns a tracked entity, so changing Status and saving writes just this
        // change. No transition rules apply: any status can replace any other.
        var v = await _db.Vehicles.FindAsync([id], ct) ?? throw new NotFoundException("Vehicle", id);
        v.Status = status;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The overlap test StartAt &lt; to &amp;&amp; EndAt &gt; from treats periods that only touch
    /// as free. For example, an assignment from 10:00 to 12:00 does not block a request from 12:00
    /// to 14:00, because 12:00 &gt; 12:00 is false.
    /// </summary>
    public async Task<IReadOnlyList<LookupDto>> AvailableVehiclesAsync(DateTime from, DateTime to, bool? chauffeurFleet, CancellationToken ct = default)
    {
        // vehicles not already assigned in the period and not under maintenance, out of service or sold
        var busy = _db.ServiceAssignments.Where(a => a.IsActive && a.VehicleId != null && a.StartAt < to && a.EndAt > from).Select(a => a.VehicleId!.Value);
        // A null chauffeurFleet returns both fleets. Results are ordered by category daily rate,
        // cheapest first.
        return await _db.Vehicles.AsNoTracking()
            .Where(v => v.Status != VehicleStatus.Maintenance && v.Status != VehicleStatus.OutOfService && v.Status != VehicleStatus.Sold
                        && !busy.Contains(v.Id) && (chauffeurFleet == null || v.IsChauffeurFleet == chauffeurFleet))
            .OrderBy(v => v.VehicleCategory.DailyRate)
            .Select(v => new LookupDto(v.Id, $"{v.Make} {v.Model} ({v.PlateNumber})", v.PlateNumberAr, v.VehicleCategory.NameEn))
            .ToListAsync(ct);
    }

    // drivers
    public Task<PagedResult<DriverDto>> DriversAsync(DriverStatus? status, PageRequest page, CancellationToken ct = default)
    {
        // Filters follow the same pattern as the vehicle listing: each one is applied only when
        // supplied.
        IQueryable<Driver> q = _db.Drivers.AsNoTracking();
        if (status.HasValue) q = q.Where(d => d.Status == status);
        if (!string.IsNullOrWhiteSpace(page.Search))
            q = q.Where(d => d.NameEn.Contains(page.Search) || d.NameAr.Contains(page.Search) || d.EmployeeCode.Contains(page.Search));

        return q.OrderBy(d => d.NameEn).Select(d => new DriverDto(
            d.Id, d.EmployeeCode, d.NameEn, d.NameAr, d.Mobile, d.Email, d.Nationality, d.LicenseNumber, d.LicenseType,
            d.LicenseExpiry, d.Status, d.Languages, d.IsDemoData)).ToPagedAsync(page, ct);
    }

    public async Task<int> CreateDriverAsync(DriverRequest r, CancellationToken ct = default)
    {
        await _driverValidator.ValidateOrThrowAsync(r, ct);
        // A match on either the employee code or the licence number rejects the request, including
        // matches among filtered-out rows.
        if (await _db.Drivers.IgnoreQueryFilters().AnyAsync(d => d.EmployeeCode == r.EmployeeCode || d.LicenseNumber == r.LicenseNumber, ct))
            throw new BusinessRuleException("Driver.Duplicate", "A driver with this employee code or licence number already exists.");

        // Status is left at the entity's default for new drivers.
        var d = new Driver
        {
            EmployeeCode = r.EmployeeCode, NameEn = r.NameEn, NameAr = r.NameAr, Mobile = r.Mobile, Email = r.Email,
            Nationality = r.Nationality, LicenseNumber = r.LicenseNumber, LicenseType = r.LicenseType, LicenseExpiry = r.LicenseExpiry,
            Languages = r.Languages
        };
        _db.Drivers.Add(d);
        await _db.SaveChangesAsync(ct);
        return d.Id;
    }

    public async Task SetDriverStatusAsync(int id, DriverStatus status, CancellationToken ct = default)
    {
        var d = await _db.Drivers.FindAsync([id], ct) ?? throw new NotFoundException("Driver", id);
        d.Status = status;
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<LookupDto>> AvailableDriversAsync(DateTime from, DateTime to, CancellationToken ct = default)
    {
        // This uses the same overlap test as the vehicle lookup, restricted to active assignments
        // that have a driver.
        var busy = _db.ServiceAssignments.Where(a => a.IsActive && a.DriverId != null && a.StartAt < to && a.EndAt > from).Select(a => a.DriverId!.Value);
        // The licence is checked only against the first day of the period. A licence that expires
        // partway through a long period still passes.
        var date = DateOnly.FromDateTime(from);
        // Drivers marked OnAssignment are included because the overlap subquery, not the status,
        // decides whether the requested period is actually taken.
        return await _db.Drivers.AsNoTracking()
            .Where(d => (d.Status == DriverStatus.Available || d.Status == DriverStatus.OnAssignment) && d.LicenseExpiry >= date && !busy.Contains(d.Id))
            .OrderBy(d => d.NameEn).Select(d => new LookupDto(d.Id, d.NameEn, d.NameAr, d.Mobile)).ToListAsync(ct);
    }
}
