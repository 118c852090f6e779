/*
 * Immutable records carrying hotel chauffeur data: guest and transfer shapes for reading, plus one
 * request that creates a booking from a hotel, guests and transfers.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

public sealed record GuestDto(
    int Id,
    string FullName,
    string? Mobile,
    string? RoomNumber,
    string? ReferenceNumber);

/// <summary>
/// Guest, Driver and Vehicle are plain text rather than ids.
/// </summary>
public sealed record TransferDto(
    int Id,
    HotelTransferType Type,
    string Pickup,
    string Dropoff,
    DateTime ScheduledAt,
    string? FlightNumber,
    string? Guest,
    string? Driver,
    string? Vehicle,
    decimal Price,
    BookingStatus Status);

/// <summary>
/// BillingCustomerId may be null.
/// </summary>
public sealed record CreateHotelBookingRequest(
    int HotelId,
    int? BillingCustomerId,
    string CustomerReference,
    string Notes,
    IReadOnlyList<GuestRequest> Guests,
    IReadOnlyList<TransferRequest> Transfers);
