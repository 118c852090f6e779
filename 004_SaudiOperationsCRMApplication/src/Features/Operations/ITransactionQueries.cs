/*
 * Paged query over service transactions. TransactionFilter can narrow the results by a DateOnly
 * range, by division, and by AmilId or Amil. Every filter field is nullable, and only the page
 * fields are required.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed record TransactionListItemDto(int Id, string TransactionNumber, string CustomerName, string Division, decimal NetRevenue, decimal GrossAmount, string CompletedAt);

public sealed record TransactionFilter(DateOnly? From, DateOnly? To, DivisionCode? Division, int? AmilId, string? Amil, int PageNumber, int PageSize);

public interface ITransactionQueries
{
    Task<PagedResult<TransactionListItemDto>> ListAsync(TransactionFilter filter, CancellationToken ct = default);
}
