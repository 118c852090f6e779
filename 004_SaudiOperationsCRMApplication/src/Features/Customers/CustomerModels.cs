/*
 * Request and response records that carry customer data between callers and ICustomerService.
 * RegisterCustomerRequest is one flat shape for both corporate and individual parties, and the
 * party type decides which field group applies. UpdateCustomerRequest is a separate shape with its
 * own fields. CustomerFilter drives the paged list of CustomerListItemDto rows, while
 * CustomerDetailDto bundles the full profile with its contacts, addresses, contracts and notes.
 */
using System.Text.Json.Serialization;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// This list mixes party type (Corporate, Individual) with status (Active, Suspended, Blacklisted).
/// A filter holds one value, so it can select by type or by status but never both at once.
/// </summary>
public enum CustomerListFilterValue { All, Corporate, Individual, Active, Suspended, Blacklisted }

/// <summary>
/// Serialized by member name rather than number, so the JSON carries "Name", "Balance" or
/// "RiskScore", and reordering the members does not change what goes over the wire.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CustomerSort { Name, Balance, RiskScore }

/// <summary>
/// PartyType and every corporate or individual field are nullable, so this record enforces no
/// combination of them. Only Country and PaymentTerms are non-nullable strings. Dates arrive as
/// strings, not DateOnly. DefaultBusinessDivisionId defaults to null, so callers may omit it.
/// </summary>
public sealed record RegisterCustomerRequest(
    CustomerType? PartyType,
    // Corporate fields
    string? LegalName,
    string? LegalNameAr,
    string? CommercialRegistrationNumber,
    string? CommercialRegistrationExpiry,
    // Individual fields
    string? FirstName,
    string? LastName,
    string? FirstNameAr,
    string? LastNameAr,
    string? DateOfBirth,
    string? Nationality,
    string? IdType,
    string? IdNumber,
    string? IdExpiryDate,
    // Common
    string? VatNumber,
    string? Email,
    string? Phone,
    string? Mobile,
    string Country,
    string? City,
    string? Address,
    string? District,
    string? PostalCode,
    string? BuildingNumber,
    string PaymentTerms,
    // Corporate-only commercial config
    string? Industry,
    decimal? CreditLimit,
    string? BillingCycle,
    bool PortalAccess,
    int? DefaultBusinessDivisionId = null);

public sealed record CustomerListItemDto(
    int Id,
    string CustomerNumber,
    CustomerType CustomerType,
    PartyStatus Status,
    string DisplayName,
    string? City,
    string PhoneOrEmail,
    decimal CurrentBalance,
    decimal CreditLimit,
    int RiskScore,
    string Segment);

/// <summary>
/// PageNumber and PageSize are plain ints with no defaults, and Search is optional.
/// </summary>
public sealed record CustomerFilter(
    string? Search,
    CustomerListFilterValue FilterValue,
    CustomerSort Sort,
    bool Descending,
    int PageNumber,
    int PageSize);

/// <summary>
/// Exposure, Available and CreditBlocked are carried as their own values next to CreditLimit and
/// CurrentBalance; this record does not derive them. RegisteredAt is a DateTime, while
/// LastOrderDate and the identity dates are strings.
/// </summary>
public sealed record CustomerDetailDto(
    int Id,
    string CustomerNumber,
    CustomerType CustomerType,
    PartyStatus Status,
    string DisplayName,
    string Country,
    string? City,
    string PhoneOrEmail,
    string PaymentTerms,
    decimal CreditLimit,
    decimal CurrentBalance,
    decimal Exposure,
    decimal Available,
    bool CreditBlocked,
    bool PortalAccess,
    string RequiredDocuments,
    string DocumentComplianceStatus,
    int RiskScore,
    string Segment,
    string Grade,
    DateTime RegisteredAt,
    string? LastOrderDate,
    decimal TotalSpending,
    string? PreferredService,
    int ActiveSubscriptions,
    string? FirstName,
    string? LastName,
    string? FirstNameAr,
    string? LastNameAr,
    string? DateOfBirth,
    string? Nationality,
    string? IdType,
    string? IdNumber,
    string? IdExpiryDate,
    string? NationalAddress,
    int? DefaultBusinessDivisionId,
    IReadOnlyList<CustomerContactDto> Contacts,
    IReadOnlyList<CustomerAddressDto> Addresses,
    IReadOnlyList<CustomerContractDto> Contracts,
    IReadOnlyList<string> Notes);

public sealed record CustomerContactDto(int Id, string Name, string Phone, string Email, string JobTitle, string Role, bool IsPrimary);

public sealed record CustomerAddressDto(int Id, string AddressType, string Name, string City, string District, string Street, string BuildingNumber, string PostalCode, bool IsDefault);

public sealed record CustomerContractDto(int Id, string ContractNumber, string StartDate, string EndDate, decimal ContractValue, decimal RatePerService, string SlaTerms, string Status);

public sealed record ContactRequest(string Name, string JobTitle, string Phone, string Email, string Role);

public sealed record AddressRequest(string AddressType, string Name, string City, string District, string Street, string BuildingNumber, string PostalCode);

/// <summary>
/// StartDate and EndDate are nullable DateOnly values, unlike the string dates in the DTOs.
/// </summary>
public sealed record ContractRequest(string ContractNumber, DateOnly? StartDate, DateOnly? EndDate, decimal ContractValue, decimal RatePerService, string SlaTerms, string? ContractFilePath);

/// <summary>
/// CreditDays is nullable, so payment terms can be set without a day count.
/// </summary>
public sealed record PaymentTermsRequest(string PaymentTerms, int? CreditDays, decimal Discount, string InvoiceSchedule, bool PrepaidRequired);

public sealed record CreditLimitRequest(decimal NewLimit, string Reason);

/// <summary>
/// Unlike registration, the core fields here are non-nullable strings and there are no
/// individual-party fields. The name is split into LegalNameAr and LegalNameEn.
/// </summary>
public sealed record UpdateCustomerRequest(
    string LegalNameAr,
    string LegalNameEn,
    string Email,
    string Phone,
    string City,
    string Address,
    string CommercialRegistrationNumber,
    string VatNumber,
    string Country,
    string? Industry,
    string? PostalCode,
    string? BuildingNumber,
    string? District,
    string? BillingCycle,
    string PaymentTerms,
    decimal CreditLimit,
    bool PortalAccess,
    string RequiredDocuments);
