/*
 * Carries the data for registering a customer as an immutable record with value equality.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// Only Email, Mobile, AccountManagerName and InitialCreditLimit may be null.
/// </summary>
public sealed record RegisterCustomerRequest(
    string NameEn,
    string NameAr,
    string CrNumber,
    string VatNumber,
    CustomerCategory Category,
    int PaymentTermsDays,
    PricingMode PricingMode,
    string? Email,
    string? Mobile,
    string? AccountManagerName,
    decimal? InitialCreditLimit);
