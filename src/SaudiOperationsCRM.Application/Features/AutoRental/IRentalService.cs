/*
 * Contract for car-rental bookings: paged listing, detail and creation, then one method per
 * lifecycle step from adding charges and confirming through agreement, start and completion, plus
 * cancellation, each taking the booking id.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Operations;

namespace SaudiOperationsCRM.Application.Features.AutoRental;

/// <summary>
/// The car-rental lifecycle, one call per step.
/// </summary>
public interface IRentalService
{
    Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter filter, CancellationToken ct = default);
    Task<RentalDetailDto> GetAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Returns the new booking's id, which the other methods take.
    /// </summary>
    Task<int> CreateAsync(CreateRentalRequest request, CancellationToken ct = default);

    Task AddChargeAsync(int id, ChargeRequest request, CancellationToken ct = default);
    Task ConfirmAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Takes the odometer reading and fuel percentage at handover.
    /// </summary>
    Task IssueAgreementAsync(int id, int odometerOut, int fuelOutPercent, CancellationToken ct = default);
    Task StartAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Return readings are optional here, unlike the handover readings, and completion returns a
    /// result object.
    /// </summary>
    Task<CompletionResultDto> CompleteAsync(int id, int? odometerIn, int? fuelInPercent, CancellationToken ct = default);
    Task CancelAsync(int id, string? reason, CancellationToken ct = default);
}
