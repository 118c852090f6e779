/*
 * Paged query over service transactions, narrowed by TransactionFilter (customer, division,
 * status, billing status, dates, service type, search).
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public interface ITransactionQueries
{
    Task<PagedResult<TransactionListItemDto>> ListAsync(TransactionFilter filter, CancellationToken ct = default);
}
