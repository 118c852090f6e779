/*
 * Maps booking entities to the records the booking endpoints return. Each charge becomes a
 * ChargeDto with its net line amount worked out here. A completed booking, together with the
 * transaction written for it, becomes a CompletionResultDto.
 */
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Operations;

/// <summary>Result of completing a booking: what it was and which transaction was written.</summary>
public sealed record CompletionResultDto(
    int BookingId, string BookingNumber,
    int ServiceTransactionId, string TransactionNumber,
    decimal TaxableAmount, decimal TaxAmount, decimal TotalAmount);

/// <summary>Shared mapping for the booking endpoints — keeps them declarative.</summary>
public static class BookingMappings
{
    /// <summary>
    /// The net amount is Round(Quantity * UnitPrice) minus DiscountAmount, and the discount is
    /// taken off after rounding. For example, 2 × 50 with a discount of 10 gives 90.
    /// </summary>
    public static ChargeDto ToDto(this BookingChargeBase c) => new(c.Id, c.ChargeType, c.Description,
        c.Quantity, c.UnitPrice, c.DiscountAmount, FinancialRounding.Round(c.Quantity * c.UnitPrice) - c.DiscountAmount,
        c.TaxConfigurationId);

    /// <summary>
    /// Taxable, tax and total amounts are copied from the transaction, not recomputed from the
    /// booking's charges.
    /// </summary>
    public static CompletionResultDto ToCompletion(this BookingBase b, ServiceTransaction t) => new(
        b.Id, b.BookingNumber, t.Id, t.TransactionNumber, t.TaxableAmount, t.TaxAmount, t.TotalAmount);
}
