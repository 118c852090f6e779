/*
 * Completes a booking and records the result inside one callback passed to the unit of work's
 * ExecuteInTransactionAsync. The booking is stamped completed with the clock's UTC time, and the
 * factory builds a service transaction from it. The context is saved, then the new transaction's
 * id is written onto the booking and saved again.
 */
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>The operational completion pipeline. One transaction:
/// <list type="number">
///   <item>mark the booking Completed;</item>
///   <item>create a ServiceTransaction from the booking;</item>
///   <item>flush, then link the booking to the transaction.</item>
/// </list></summary>
public sealed class ServiceCompletionService : IServiceCompletionService
{
    private readonly IApplicationDbContext _db;
    private readonly IUnitOfWork _uow;
    private readonly IServiceTransactionFactory _factory;
    private readonly Domain.Interfaces.IClock _clock;

    public ServiceCompletionService(IApplicationDbContext db, IUnitOfWork uow,
        IServiceTransactionFactory factory, Domain.Interfaces.IClock clock)
    { _db = db; _uow = uow; _factory = factory; _clock = clock; }

    public Task<Domain.Entities.Operations.ServiceTransaction> CompleteAsync(
        Domain.Entities.Operations.BookingBase booking, CancellationToken cancellationToken = default)
        => _uow.ExecuteInTransactionAsync(async ct =>
        {
            // Completion runs first so the booking handed to the factory already carries its
            // completion time.
            booking.Complete(_clock.UtcNow);
            var tx = await _factory.CreateFromBookingAsync(booking, ct);
            await _db.SaveChangesAsync(ct);                  // assigns tx.Id before we link
            booking.LinkServiceTransaction(tx.Id);
            await _db.SaveChangesAsync(ct);                  // persists the booking link
            return tx;
        }, cancellationToken);
}
