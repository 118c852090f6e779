/*
 * Holds data for three invoice views: a filtered page of summaries, one invoice with tax settings,
 * and a generation form.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Settings;

namespace SaudiOperationsCRM.Web.Models;

public sealed record InvoiceIndexViewModel(
    PagedResult<InvoiceSummaryDto> Result,
    InvoiceFilter Filter,
    IReadOnlyList<LookupDto> Customers);

public sealed record InvoiceDetailsViewModel(
    InvoiceDetailDto Invoice,
    IReadOnlyList<TaxConfigurationDto> Taxes);

/// <summary>
/// Preview and PreviewError are independent nullable values, so the view must handle either, both
/// or neither being set.
/// </summary>
public sealed record GenerateInvoiceViewModel(
    IReadOnlyList<LookupDto> Customers,
    int? CustomerId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    InvoiceDetailDto? Preview,
    string? PreviewError);
