/*
 * Immutable records for bookings and their charges: list rows for display, charge lines as read
 * back, and charge input from callers.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed record BookingListItemDto(
    int Id,
    string BookingNumber,
    int CustomerId,
    string CustomerName,
    DivisionCode Division,
    DateTime ServiceDate,
    string Summary,
    BookingStatus Status,
    decimal NetAmount,
    int? ServiceTransactionId,
    bool IsDemoData);

public sealed record ChargeDto(
    int Id,
    string ChargeType,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountAmount,
    decimal NetAmount,
    int? TaxConfigurationId);

/// <summary>
/// Unlike ChargeDto, this input shape has no Id or NetAmount; when discount or tax is left out,
/// they default to 0 and null.
/// </summary>
public sealed record ChargeRequest(
    string ChargeType,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountAmount = 0,
    int? TaxConfigurationId = null);
