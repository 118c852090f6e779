/*
 * Looks up VAT rates in the tax configurations: a given configuration, or else the default of the
 * business division, refused when not in effect on the date; and the default standard rate in
 * effect on a date. Each rate is checked by TaxRate.Validate before it is returned.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class TaxRateResolver(IApplicationDbContext db) : ITaxRateResolver
{
    public async Task<TaxRate> ResolveAsync(int? taxConfigurationId, int businessDivisionId, DateOnly asOf, CancellationToken cancellationToken = default)
    {
        var id = taxConfigurationId ?? await db.BusinessDivisions.AsNoTracking()
            .Where(d => d.Id == businessDivisionId).Select(d => d.DefaultTaxConfigurationId)
            .FirstAsync(cancellationToken);
        var configuration = await db.TaxConfigurations.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, cancellationToken)
            ?? throw new NotFoundException(nameof(TaxConfiguration), id);
        if (configuration.EffectiveFrom > asOf || configuration.EffectiveTo < asOf)
            throw new BusinessRuleException("Tax.NotInEffect", $"Tax configuration {configuration.Code} is not in effect on {asOf:yyyy-MM-dd}.");
        return configuration.ToTaxRate().Validate();
    }

    public async Task<TaxRate> DefaultStandardRateAsync(DateOnly asOf, CancellationToken cancellationToken = default)
    {
        // The latest default standard-rated configuration that has taken effect by asOf.
        var configuration = await db.TaxConfigurations.AsNoTracking()
            .Where(t => t.IsDefault && t.Category == TaxCategoryCode.S
                && t.EffectiveFrom <= asOf && (t.EffectiveTo == null || t.EffectiveTo >= asOf))
            .OrderByDescending(t => t.EffectiveFrom)
            .FirstOrDefaultAsync(cancellationToken)
            ?? throw new NotFoundException("Default standard VAT configuration", asOf);
        return configuration.ToTaxRate().Validate();
    }
}
