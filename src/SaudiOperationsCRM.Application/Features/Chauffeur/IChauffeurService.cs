/*
 * Contract for chauffeur bookings, shaped like the rental one and sharing its list item, filter,
 * charge and completion types, with assignment in place of the agreement step.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Operations;

namespace SaudiOperationsCRM.Application.Features.Chauffeur;

public interface IChauffeurService
{
    Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter filter, CancellationToken ct = default);
    Task<ChauffeurDetailDto> GetAsync(int id, CancellationToken ct = default);
    Task<int> CreateAsync(CreateChauffeurRequest request, CancellationToken ct = default);

    /// <summary>
    /// Assigns the driver and the vehicle together in one call.
    /// </summary>
    Task AssignAsync(int id, int driverId, int vehicleId, CancellationToken ct = default);
    Task AddChargeAsync(int id, ChargeRequest request, CancellationToken ct = default);
    Task StartAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Unlike rental completion, takes no odometer or fuel readings.
    /// </summary>
    Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default);
    Task CancelAsync(int id, string? reason, CancellationToken ct = default);
}
