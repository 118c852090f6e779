/*
 * Defines the read-only shape returned for one customer, pairing scalar figures with child
 * collections exposed as read-only lists.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// As a positional record its properties are init-only and equality compares each member, so copies
/// holding equal items in different list objects are unequal; Arabic name, registration and tax
/// numbers, contact fields, status reason and activation date may be null.
/// </summary>
public sealed record CustomerDetailDto(
    int Id,
    string CustomerCode,
    string NameEn,
    string? NameAr,
    string? CrNumber,
    string? VatNumber,
    CustomerCategory Category,
    CustomerStatus Status,
    string? StatusReason,
    string AccountManagerUserId,
    string AccountManagerName,
    int PaymentTermsDays,
    PricingMode PricingMode,
    string? Email,
    string? Mobile,
    string? Website,
    decimal OutstandingBalance,
    decimal CreditLimit,
    decimal UnbilledAmount,
    decimal CreditUtilizationPercent,
    DateTime? ActivatedAt,
    bool IsDemoData,
    IReadOnlyList<ContactDto> Contacts,
    IReadOnlyList<AddressDto> Addresses,
    IReadOnlyList<ContractDto> Contracts,
    IReadOnlyList<CreditLimitDto> CreditLimits,
    IReadOnlyList<NoteDto> Notes,
    IReadOnlyList<DocumentDto> Documents);
