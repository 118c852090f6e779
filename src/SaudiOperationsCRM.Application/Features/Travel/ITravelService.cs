/*
 * Travel booking lifecycle: airline lookup, list, detail and create, then charges, ticketing,
 * completion, cancellation and refund requests. Each call after creation is keyed by the booking
 * id.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;

namespace SaudiOperationsCRM.Application.Features.Travel;

public interface ITravelService
{
    Task<IReadOnlyList<LookupDto>> AirlinesAsync(CancellationToken ct = default);

    Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter filter, CancellationToken ct = default);
    Task<TravelDetailDto> GetAsync(int id, CancellationToken ct = default);
    Task<int> CreateAsync(CreateTravelRequest request, CancellationToken ct = default);
    Task AddChargeAsync(int id, ChargeRequest request, CancellationToken ct = default);
    Task TicketAsync(int id, CancellationToken ct = default);
    Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Unlike hotel cancellation, this call takes a cancellation fee and returns a
    /// CompletionResultDto.
    /// </summary>
    Task<CompletionResultDto?> CancelAsync(int id, decimal cancellationFee, string? reason, CancellationToken ct = default);
    /// <summary>
    /// A refund request carries an amount and a reference string.
    /// </summary>
    Task RequestRefundAsync(int id, decimal amount, string? reference, CancellationToken ct = default);
}
