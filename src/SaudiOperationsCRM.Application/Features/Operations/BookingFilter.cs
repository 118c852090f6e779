/*
 * Booking search criteria with optional customer, status and DateOnly bounds, forwarding page
 * (default 1), page size (default 20) and search text to PageRequest.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed record BookingFilter(
    int? CustomerId = null,
    BookingStatus? Status = null,
    DateOnly? From = null,
    DateOnly? To = null,
    int Page = 1,
    int PageSize = 20,
    string? Search = null) : PageRequest(Page, PageSize, Search);
