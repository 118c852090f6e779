/*
 * Guards and records driver and vehicle time bands held as ServiceAssignment rows.
 * EnsureAvailableAsync builds one overlap query over active assignments and checks the driver,
 * then the vehicle, throwing a BusinessRuleException that names the clashing booking reference.
 * ReserveAsync runs that check, resolves the division id and stages an active assignment.
 * ReleaseAsync deactivates a source's active rows rather than deleting them. Neither writer saves;
 * the caller's save persists the change.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>Conflict guard + reservation writer for driver/vehicle time bands. The commands
/// call this <i>before</i> acting so the error is a clean BusinessRuleException rather than
/// a partial-update state.</summary>
public sealed class ResourceScheduler : IResourceScheduler
{
    private readonly IApplicationDbContext _db;
    public ResourceScheduler(IApplicationDbContext db) => _db = db;

    /// <summary>
    /// The exclude pair lets a source ignore its own rows when it is checked again. For example, an
    /// existing band of 09:00–11:00 against a request of 11:00–12:00 gives StartAt 09 &lt; 12,
    /// true, but EndAt 11 &gt; 11, false, so there is no clash.
    /// </summary>
    public async Task EnsureAvailableAsync(int? driverId, int? vehicleId,
        DateTime startAt, DateTime endAt, string? excludeSourceType, int? excludeSourceId,
        CancellationToken ct = default)
    {
        // Interval overlap: [s1,e1) ∩ [s2,e2) ≠ ∅ ⇔ s1 < e2 ∧ e1 > s2. Back-to-back is allowed.
        var overlapping = _db.ServiceAssignments.Where(a =>
            a.IsActive && a.StartAt < endAt && a.EndAt > startAt
            && !(a.SourceType == excludeSourceType && a.SourceId == excludeSourceId));

        // The query is deferred, so each check adds its own filter and makes its own database
        // round trip. When both resources clash, the driver conflict is the one reported.
        if (driverId is { } d)
        {
            // Only the first clashing booking reference is fetched, for use in the message.
            var clash = await overlapping.Where(a => a.DriverId == d)
                .Select(a => a.BookingReference).FirstOrDefaultAsync(ct);
            if (clash is not null)
                throw new BusinessRuleException("Schedule.DriverConflict",
                    $"Driver is already assigned to {clash} in that time window.");
        }
        if (vehicleId is { } v)
        {
            var clash = await overlapping.Where(a => a.VehicleId == v)
                .Select(a => a.BookingReference).FirstOrDefaultAsync(ct);
            if (clash is not null)
                throw new BusinessRuleException("Schedule.VehicleConflict",
                    $"Vehicle is already allocated to {clash} in that time window.");
        }
    }

    public async Task ReserveAsync(Domain.Enums.DivisionCode division, string sourceType, int sourceId,
        string bookingReference, int? driverId, int? vehicleId, DateTime startAt, DateTime endAt,
        CancellationToken ct = default)
    {
        // No exclusion is passed, so any active overlapping row for the same driver or vehicle
        // blocks the reservation, even one from this same source.
        await EnsureAvailableAsync(driverId, vehicleId, startAt, endAt, null, null, ct);

        // FirstAsync throws if no division has this code.
        var divisionId = await _db.BusinessDivisions.Where(d => d.Code == division)
            .Select(d => d.Id).FirstAsync(ct);
        _db.ServiceAssignments.Add(new ServiceAssignment
        {
            BusinessDivisionId = divisionId,
            SourceType = sourceType, SourceId = sourceId, BookingReference = bookingReference,
            DriverId = driverId, VehicleId = vehicleId,
            StartAt = startAt, EndAt = endAt, IsActive = true,
        });
    }

    public async Task ReleaseAsync(string sourceType, int sourceId, CancellationToken ct = default)
    {
        var rows = await _db.ServiceAssignments
            .Where(a => a.SourceType == sourceType && a.SourceId == sourceId && a.IsActive).ToListAsync(ct);
        // Flagged rows drop out of the IsActive filter in later overlap checks once the caller
        // saves.
        foreach (var r in rows) r.IsActive = false;
    }
}
