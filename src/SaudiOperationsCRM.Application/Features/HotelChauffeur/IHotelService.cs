/*
 * Hotel master data plus the hotel booking lifecycle: list, detail and create, then confirm with a
 * confirmation number, assign a transfer, add charges, complete and cancel.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

public interface IHotelService
{
    Task<IReadOnlyList<HotelDto>> HotelsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<LookupDto>> HotelLookupAsync(CancellationToken ct = default);
    Task<int> CreateHotelAsync(HotelRequest r, CancellationToken ct = default);

    Task<PagedResult<BookingListItemDto>> ListAsync(BookingFilter filter, CancellationToken ct = default);
    Task<HotelBookingDetailDto> GetAsync(int id, CancellationToken ct = default);
    Task<int> CreateAsync(CreateHotelBookingRequest request, CancellationToken ct = default);
    Task ConfirmAsync(int id, string confirmationNumber, CancellationToken ct = default);
    /// <summary>
    /// transferId, driverId and vehicleId arrive together, so one call puts both a driver and a
    /// vehicle on a single transfer of the booking.
    /// </summary>
    Task AssignTransferAsync(int id, int transferId, int driverId, int vehicleId, CancellationToken ct = default);
    Task AddChargeAsync(int id, ChargeRequest request, CancellationToken ct = default);
    /// <summary>
    /// Returns a CompletionResultDto, whereas CancelAsync returns nothing.
    /// </summary>
    Task<CompletionResultDto> CompleteAsync(int id, CancellationToken ct = default);
    Task CancelAsync(int id, string? reason, CancellationToken ct = default);
}
