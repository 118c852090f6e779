/*
 * Immutable records carry payment data outward: a printable receipt, a summary row for lists, and
 * a statement line. They only hold values and compute nothing.
 */
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Payments;

/// <summary>
/// Seller uses the shared PartyDto type from Billing, so any change to that record also changes the
/// receipt's shape.
/// </summary>
public sealed record ReceiptDto(
    int PaymentId, string ReceiptNumber, DateOnly PaymentDate, PaymentMethod Method,
    decimal Amount, decimal Allocated, decimal Unallocated, string? Reference,
    string CustomerName, string? CustomerNameAr, string? CustomerVat,
    PartyDto Seller, IReadOnlyList<ReceiptAllocationDto> Allocations, decimal CustomerBalanceAfter);

public sealed record PaymentListItemDto(
    int Id, string ReceiptNumber, DateOnly PaymentDate, string CustomerName,
    PaymentMethod Method, decimal Amount, decimal Allocated, string? Reference, PaymentStatus Status);

/// <summary>
/// Balance is a stored field that the caller supplies. It is not computed from Debit and Credit
/// here.
/// </summary>
public sealed record LedgerEntryDto(
    DateOnly Date, LedgerEntryType Type, string Reference, string Description,
    decimal Debit, decimal Credit, decimal Balance);
