/*
 * Positional immutable records that shape an invoice's tax lines, per-division subtotals, received
 * payments and seller or buyer details; being records, instances with equal field values compare
 * equal.
 */
using SaudiOperationsCRM.Domain.Entities;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed record TaxBreakdownDto(
    TaxCategoryCode Category,
    decimal Rate,
    decimal TaxableAmount,
    decimal VatAmount,
    string? ExemptionReason);

public sealed record DivisionSubtotalDto(
    DivisionCode Division,
    string Name,
    decimal TaxableAmount,
    decimal VatAmount,
    decimal Total);

public sealed record InvoicePaymentDto(
    string ReceiptNumber,
    DateOnly PaymentDate,
    PaymentMethod Method,
    decimal Amount,
    string? Reference);

/// <summary>
/// Both names are required, while every identifier, contact and bank field may be null.
/// </summary>
public sealed record PartyDto(
    string NameEn,
    string NameAr,
    string? VatNumber,
    string? CrNumber,
    string? Address,
    string? Phone,
    string? Email,
    string? Iban,
    string? BankName);
