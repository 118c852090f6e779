/*
 * ResolveAsync takes an optional configuration id, a required division id and a date.
 * DefaultStandardRateAsync needs only the date.
 */
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Resolves a VAT rate from admin-managed tax configurations against the current date,
/// optionally scoped to a business division. Never hardcoded at call sites.
/// </summary>
public interface ITaxRateResolver
{
    Task<TaxRate> ResolveAsync(int? taxConfigurationId, int businessDivisionId, DateOnly asOf, CancellationToken cancellationToken = default);
    Task<TaxRate> DefaultStandardRateAsync(DateOnly asOf, CancellationToken cancellationToken = default);
}
