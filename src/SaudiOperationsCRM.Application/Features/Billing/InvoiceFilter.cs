/*
 * Holds invoice list criteria; paging and search text pass to PageRequest, which defaults to page
 * 1 of 20 rows.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed record InvoiceFilter(
    int? CustomerId = null,
    InvoiceStatus? Status = null,
    DateOnly? From = null,
    DateOnly? To = null,
    int Page = 1,
    int PageSize = 20,
    string? Search = null) : PageRequest(Page, PageSize, Search);
