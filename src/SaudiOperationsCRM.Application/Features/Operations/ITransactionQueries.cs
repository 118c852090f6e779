/*
 * Paged query over service transactions, narrowed by the TransactionFilter in
 * Transactions.Dtos.cs (customer, division, status, billing status, dates, service type, search).
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public interface ITransactionQueries
{
    Task<PagedResult<TransactionListItemDto>> ListAsync(TransactionFilter filter, CancellationToken ct = default);
}
