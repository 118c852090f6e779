/*
 * Carries one booking's full detail as an immutable record. It combines the booking's own fields
 * with read-only lists of passengers, segments, charges and status history.
 */
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;
using System;
using System.Collections.Generic;

namespace SaudiOperationsCRM.Application.Features.Travel;

/// <summary>
/// Because this is a positional record, equality compares every field by value. The lists compare
/// by reference, so two records with equal contents but separate list instances are unequal.
/// </summary>
public sealed record TravelDetailDto(
    int Id,
    string BookingNumber,
    int CustomerId,
    string CustomerName,
    string Pnr,
    TripType TripType,
    BookingStatus Status,
    DateTime? TicketedAt,
    string CustomerReference,
    string? Notes,
    RefundStatus RefundStatus,
    decimal RefundAmount,
    string? RefundReference,
    int? ServiceTransactionId,
    bool PassportsMasked,
    IReadOnlyList<PassengerDto> Passengers,
    IReadOnlyList<SegmentDto> Segments,
    IReadOnlyList<ChargeDto> Charges,
    IReadOnlyList<StatusHistoryDto> History);
