/*
 * Carries editable customer details as an immutable record.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// Holds no registry, VAT, payment-term or pricing fields, unlike registration.
/// </summary>
public sealed record UpdateCustomerRequest(
    string NameEn,
    string NameAr,
    CustomerCategory Category,
    string? Email,
    string? Mobile,
    string? Website,
    string? AccountManagerName);
