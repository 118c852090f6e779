/*
 * Immutable records carry customer data between layers: a list filter whose paging and search
 * values go to the PageRequest base, one row per customer, a generic lookup entry and a contact
 * entry.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// Paging starts at page 1 with 20 rows per page unless the caller says otherwise.
/// </summary>
public sealed record CustomerFilter(
    string? Search       = null,
    CustomerStatus? Status   = null,
    CustomerCategory? Category = null,
    int Page             = 1,
    int PageSize         = 20) : PageRequest(Page, PageSize, Search);

public sealed record CustomerListItemDto(
    int Id, string CustomerCode, string? NameEn, string? NameAr,
    string? CrNumber, string? VatNumber, CustomerCategory Category,
    CustomerStatus Status, string? AccountManager, int PaymentTermsDays,
    decimal OutstandingBalance, bool IsDemoData);

/// <summary>
/// NameAr and Extra may be omitted and then stay null.
/// </summary>
public sealed record LookupDto(int Id, string Name, string? NameAr = null, string? Extra = null);
public sealed record ContactDto(int Id, string Name, string? JobTitle, string? Email, string? Mobile, bool IsPrimary, bool IsBilling);
