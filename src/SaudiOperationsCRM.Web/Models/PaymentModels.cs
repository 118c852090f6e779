using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Payments;

namespace SaudiOperationsCRM.Web.Models;

/// <summary>Payments list view and search filter model.</summary>
/// <param name="Result">Records for the current page.</param>
/// <param name="CustomerId">Optional customer filter criterion.</param>
/// <param name="Customers">Customers for the filter dropdown.</param>
public sealed record PaymentIndexViewModel(
    PagedResult<PaymentListItemDto> Result,
    int? CustomerId,
    IReadOnlyList<LookupDto> Customers);

/// <summary>Record payment page model carrying dropdown data and defaults.</summary>
/// <param name="Customers">Customers for the dropdown.</param>
/// <param name="CustomerId">Preselected customer id (null when not provided).</param>
/// <param name="OpenInvoices">Open invoices for the selected customer, for optional allocation.</param>
/// <param name="Today">Default payment date.</param>
public sealed record RecordPaymentViewModel(
    IReadOnlyList<LookupDto> Customers,
    int? CustomerId,
    IReadOnlyList<InvoiceSummaryDto> OpenInvoices,
    DateOnly Today);
