/*
 * Runs an operation inside one database transaction on the application context. A call made
 * while a transaction is already open (a transactional command dispatched by another) joins it
 * instead of opening a second one; only the outermost call commits or rolls back.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Persistence;

public sealed class EfUnitOfWork(ApplicationDbContext db) : IUnitOfWork
{
    public async Task<T> ExecuteInTransactionAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken = default)
    {
        if (db.Database.CurrentTransaction is not null)
            return await operation(cancellationToken);

        // The execution strategy owns retries, so the whole transaction is what gets retried.
        var strategy = db.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async ct =>
        {
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            try
            {
                var result = await operation(ct);
                await transaction.CommitAsync(ct);
                return result;
            }
            catch
            {
                await transaction.RollbackAsync(CancellationToken.None);
                // Rolled-back changes must not reach the database with a later save.
                db.ChangeTracker.Clear();
                throw;
            }
        }, cancellationToken);
    }
}
