/*
 * Bundles one page of transactions, the filter in use, and customer lookups for the transactions
 * list view.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Operations;

namespace SaudiOperationsCRM.Web.Models;

public sealed record TransactionsViewModel(
    PagedResult<TransactionListItemDto> Result,
    TransactionFilter Filter,
    IReadOnlyList<LookupDto> Customers);
