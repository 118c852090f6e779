/*
 * Carries one chauffeur booking's full details as an immutable record. It combines the booking's
 * own fields with its charge lines and status history, which are types from the Operations
 * feature.
 */
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Chauffeur;

/// <summary>
/// As a positional record, value equality compares the two lists by reference, not by their items.
/// </summary>
public sealed record ChauffeurDetailDto(
    int Id, string BookingNumber, int CustomerId, string CustomerName,
    string PassengerName, string? PassengerMobile, int PassengerCount,
    string PickupLocation, string DropoffLocation, DateTime PickupAt,
    decimal DurationHours, ChauffeurServiceBasis ServiceBasis, decimal Rate,
    BookingStatus Status, string? Driver, string? DriverAr, string? Vehicle,
    string? CustomerReference, string? Notes, int? ServiceTransactionId,
    IReadOnlyList<ChargeDto> Charges, IReadOnlyList<StatusHistoryDto> History);
