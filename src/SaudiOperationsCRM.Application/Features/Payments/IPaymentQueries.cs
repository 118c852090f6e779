/*
 * Payment read side: a paged list optionally scoped to one customer, a receipt per payment, a
 * customer statement over a DateOnly range, and aging rows that can also be scoped by customer.
 */
using SaudiOperationsCRM.Application.Common;

namespace SaudiOperationsCRM.Application.Features.Payments;

public interface IPaymentQueries
{
    Task<PagedResult<PaymentListItemDto>> ListAsync(int? customerId, PageRequest page, CancellationToken ct = default);
    Task<ReceiptDto> GetReceiptAsync(int paymentId, CancellationToken ct = default);
    Task<StatementDto> GetStatementAsync(int customerId, DateOnly from, DateOnly to, CancellationToken ct = default);
    Task<IReadOnlyList<AgingRowDto>> GetAgingAsync(int? customerId, CancellationToken ct = default);
}
