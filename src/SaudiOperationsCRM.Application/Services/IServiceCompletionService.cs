/*
 * Callers pass the booking entity itself, not its id, and get back the transaction built for it.
 * The interface has no separate methods for invoicing, ledger posting or driver release.
 */
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Operations;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>
/// The single owned path for marking a booking Completed. It builds the net-revenue
/// <see cref="ServiceTransaction"/> (see <see cref="IServiceTransactionFactory"/>) and
/// raises one <see cref="ServiceCompletedEvent"/> so that, within the same transaction
/// and as one best-effort step: a draft invoice is generated from the transaction,
/// a customer ledger entry is posted for that invoice, and (for chauffeur/hotel
/// bookings) the driver is released. Every service family's complete endpoint must go
/// through this rather than setting Status=Completed directly — that is what keeps
/// invoice/ledger generation uniform and double-generation impossible.
/// </summary>
public interface IServiceCompletionService
{
    Task<ServiceTransaction> CompleteAsync(BookingBase booking, CancellationToken cancellationToken = default);
}
