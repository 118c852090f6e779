/*
 * Runs the operation delegate inside a transaction, passing it the token, and returns whatever the
 * delegate returns.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Thin transactional boundary over the already-disciplined DbContext.</summary>
public interface IUnitOfWork
{
    Task<T> ExecuteInTransactionAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken = default);
}
