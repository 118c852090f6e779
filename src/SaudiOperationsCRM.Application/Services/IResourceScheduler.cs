/*
 * A three-step guard. EnsureAvailableAsync checks a driver and/or vehicle for a time window,
 * ReserveAsync records a hold for a source with its division and booking reference, and
 * ReleaseAsync frees everything held by that source type and id.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>
/// Central fleet/driver booking guard. Every chauffeur and hotel-transfer assignment,
/// plus any booking that changes a duration, runs through here so no vehicle or driver
/// is ever double-booked. Overlap is a half-open interval check ("ends at = 10:00" vs
/// "starts at = 10:00" does not overlap), so back-to-back bookings are allowed.
/// </summary>
public interface IResourceScheduler
{
    /// <summary>
    /// The exclude pair lets a source be checked while its own existing reservation is ignored, so
    /// a booking whose duration changes does not clash with itself.
    /// </summary>
    Task EnsureAvailableAsync(int? driverId, int? vehicleId, DateTime startAt, DateTime endAt, string? excludeSourceType, int? excludeSourceId, CancellationToken ct = default);

    Task ReserveAsync(
        DivisionCode division,
        string sourceType,
        int sourceId,
        string bookingReference,
        int? driverId,
        int? vehicleId,
        DateTime startAt,
        DateTime endAt,
        CancellationToken ct = default);

    Task ReleaseAsync(string sourceType, int sourceId, CancellationToken ct = default);
}
