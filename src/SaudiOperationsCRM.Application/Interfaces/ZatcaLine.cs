/*
 * Defines two immutable records: one invoice line's amounts, and a subtotal of taxable and VAT
 * amounts for each tax category.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Positional record, so two instances are equal only when every field, including every amount,
/// matches.
/// </summary>
public sealed record ZatcaLine(
    int LineNumber,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountAmount,
    decimal TaxableAmount,
    TaxCategoryCode TaxCategory,
    decimal VatRate,
    decimal VatAmount,
    decimal LineTotal,
    string? ExemptionReasonCode,
    string? ExemptionReason);

/// <summary>
/// Holds no line number or quantity, only totals grouped by category and rate.
/// </summary>
public sealed record ZatcaTaxSubtotal(
    TaxCategoryCode TaxCategory,
    decimal VatRate,
    decimal TaxableAmount,
    decimal VatAmount,
    string? ExemptionReasonCode,
    string? ExemptionReason);
