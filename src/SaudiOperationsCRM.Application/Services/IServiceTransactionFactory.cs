/*
 * Takes any BookingBase and asynchronously returns the ServiceTransaction built from it.
 * Completion returns this same transaction type for each booking it completes.
 */
using SaudiOperationsCRM.Domain.Entities.Operations;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>
/// Builds the immutable net-revenue fact for a completed booking. Only the four
/// application booking bases are supported — an unknown subtype is rejected
/// explicitly, never silently defaulted.
/// </summary>
public interface IServiceTransactionFactory
{
    Task<ServiceTransaction> CreateFromBookingAsync(BookingBase booking, CancellationToken cancellationToken = default);
}
