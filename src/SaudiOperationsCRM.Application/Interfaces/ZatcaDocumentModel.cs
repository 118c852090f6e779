/*
 * Immutable records carry one invoice or note, with its totals, hash chain and counter, into
 * validation and signing, and carry each outcome back.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Totals are stored exactly as passed in, because a positional record with no body never checks
/// that they add up.
/// </summary>
public sealed record ZatcaDocumentModel(
    ZatcaDocumentType DocumentType,
    ZatcaInvoiceType InvoiceType,
    string DocumentNumber,
    Guid Uuid,
    DateTime IssueDateTimeUtc,
    long InvoiceCounterValue,
    string? PreviousInvoiceHash,
    ZatcaParty Seller,
    ZatcaParty Buyer,
    string CurrencyCode,
    IReadOnlyList<ZatcaLine> Lines,
    IReadOnlyList<ZatcaTaxSubtotal> TaxSubtotals,
    decimal LineExtensionAmount,
    decimal DiscountTotal,
    decimal TaxExclusiveAmount,
    decimal VatTotal,
    decimal TaxInclusiveAmount,
    decimal PayableAmount,
    string? BillingReferenceNumber = null,
    string? AdjustmentReason = null,
    DateOnly? DeliveryDate = null);

/// <summary>
/// IsValid is a separate value, so nothing here ties it to Errors being empty.
/// </summary>
public sealed record ZatcaValidationResult(
    bool IsValid,
    IReadOnlyList<string> Errors,
    IReadOnlyList<string> Warnings);

/// <summary>
/// Whether signing was cryptographic is its own flag, separate from the signed XML and hash.
/// </summary>
public sealed record ZatcaSignatureResult(
    string SignedXml,
    string InvoiceHash,
    string QrCodeBase64,
    bool IsCryptographicallySigned);
