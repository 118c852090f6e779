/*
 * Shapes customer data for MVC views: a filtered, paged list, a full profile and an entry form.
 * The records are immutable and set through their constructors, while the form class has setters
 * so model binding can fill it.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Web.Models;

public sealed record CustomerIndexViewModel(PagedResult<CustomerListItemDto> Result, CustomerFilter Filter);

/// <summary>
/// Each booking type and ledger pages on its own, and Activity is an unpaged list.
/// </summary>
public sealed record CustomerDetailsViewModel(
    CustomerDetailDto Customer,
    PagedResult<BookingListItemDto> Rentals,
    PagedResult<BookingListItemDto> Chauffeur,
    PagedResult<BookingListItemDto> Travel,
    PagedResult<BookingListItemDto> Hotel,
    PagedResult<TransactionListItemDto> Transactions,
    PagedResult<InvoiceSummaryDto> Invoices,
    PagedResult<PaymentListItemDto> Payments,
    StatementDto Statement,
    IReadOnlyList<ActivityDto> Activity);

public sealed class CustomerFormModel
{
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string CrNumber { get; set; } = string.Empty;
    public string VatNumber { get; set; } = string.Empty;
    /// <summary>
    /// A blank form starts as a corporate customer on 30-day terms with tax-exclusive pricing.
    /// </summary>
    public CustomerCategory Category { get; set; } = CustomerCategory.Corporate;
    public int PaymentTermsDays { get; set; } = 30;
    public PricingMode PricingMode { get; set; } = PricingMode.TaxExclusive;
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public string? AccountManagerName { get; set; }
    /// <summary>
    /// Null means no limit was entered, which stays distinct from zero.
    /// </summary>
    public decimal? CreditLimit { get; set; }
}
