using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

/// <param name="ServiceType">Filter to one service type by its code.</param>
public sealed record TransactionFilter(
    int? CustomerId = null,
    DivisionCode? Division = null,
    TransactionStatus? Status = null,
    BillingStatus? BillingStatus = null,
    DateOnly? From = null,
    DateOnly? To = null,
    string? ServiceType = null,
    int Page = 1, int PageSize = 20, string? Search = null)
    : PageRequest(Page, PageSize, Search);
