/*
 * Describes a VAT rate tied to a tax configuration id and a category, with optional exemption
 * reason fields, and checks on demand that rate and category agree.
 */
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.ValueObjects;

/// <summary>VAT rate applied to a line / document, traceable to a TaxConfiguration.</summary>
public sealed record TaxRate(
    int TaxConfigurationId,
    TaxCategoryCode Category,
    decimal Rate,
    string? ExemptionReasonCode = null,
    string? ExemptionReason = null)
{
    public TaxRate Validate()
    {
        // The rate is a fraction with both bounds allowed, so 0.15 passes and 15 throws.
        if (Rate < 0m || Rate > 1m)
            throw new BusinessRuleException("Tax.InvalidRate", "VAT rate must be a fraction between 0 and 1 (e.g. 0.15).");

        // Only category S may carry a nonzero rate; every other category must be exactly 0.
        if (Category != TaxCategoryCode.S && Rate != 0m)
            throw new BusinessRuleException("Tax.InvalidRate", $"Category {Category} must have a zero rate.");

        // Returns itself so validation can be chained onto construction.
        return this;
    }
}
