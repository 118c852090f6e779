/*
 * Read-only shape of one hotel booking, joining hotel and customer names with its status,
 * references, guests, transfers, charges and status history for callers.
 */
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

public sealed record HotelBookingDetailDto(
    int Id, string BookingNumber, int HotelId, string HotelName, int CustomerId, string CustomerName,
    string? ConfirmationNumber, BookingStatus Status, string? CustomerReference, string? Notes, int? ServiceTransactionId,
    IReadOnlyList<GuestDto> Guests, IReadOnlyList<TransferDto> Transfers,
    IReadOnlyList<ChargeDto> Charges, IReadOnlyList<StatusHistoryDto> History);
