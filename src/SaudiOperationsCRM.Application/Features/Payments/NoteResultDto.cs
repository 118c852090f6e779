/*
 * Result of a saved note: number, referenced invoice, taxable, VAT and total amounts, and
 * statuses.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Payments;

public sealed record NoteResultDto(
    int Id,
    string Number,
    string InvoiceNumber,
    decimal TaxableAmount,
    decimal VatAmount,
    decimal TotalAmount,
    NoteStatus Status,
    ZatcaStatus ZatcaStatus);
