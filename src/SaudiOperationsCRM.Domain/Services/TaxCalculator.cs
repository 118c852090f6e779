/*
 * Computes one line's amounts from quantity, unit price, discount, VAT rate and pricing mode.
 * Inputs are checked, gross and discount are rounded, and the net after discount goes to the
 * exclusive branch, which adds tax on top, or the inclusive branch, which splits tax out of it.
 */
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Services;

/// <summary>
/// The single ERP VAT engine. Deterministic: the same inputs always produce
/// the same totals.
///
/// Exclusive: tax = net * rate, total = net + tax.
/// Inclusive: net  = price / (1 + rate), tax = price - net.
/// </summary>
public sealed class TaxCalculator : ITaxCalculator
{
    public LineAmounts Calculate(
        decimal quantity,
        decimal unitPrice,
        decimal discountAmount,
        decimal vatRate,
        PricingMode pricingMode)
    {
        Common.Guard.Positive(quantity, "Quantity");
        Common.Guard.NotNegative(unitPrice, "Unit price");
        Common.Guard.NotNegative(discountAmount, "Discount");

        if (vatRate < 0m || vatRate > 1m)
            throw new BusinessRuleException("Tax.InvalidRate", "VAT rate must be between 0 and 1.");

        var gross = Common.FinancialRounding.Round(quantity * unitPrice);
        var discount = Common.FinancialRounding.Round(discountAmount);

        // Both sides are compared after rounding, so the check matches the amounts stored.
        if (discount > gross)
            throw new BusinessRuleException("Tax.DiscountExceedsAmount", "Discount cannot exceed the line amount.");

        var net = gross - discount;

        return pricingMode switch
        {
            PricingMode.TaxExclusive => Exclusive(gross, discount, net, vatRate),
            PricingMode.TaxInclusive => Inclusive(gross, discount, net, vatRate),
            _ => throw new BusinessRuleException("Tax.PricingMode", $"Unsupported pricing mode {pricingMode}.")
        };
    }

    private static LineAmounts Exclusive(decimal gross, decimal discount, decimal net, decimal rate)
    {
        // Net 100 at rate 0.15 gives tax 15 and total 115.
        var tax = Common.FinancialRounding.Round(net * rate);
        return new LineAmounts(gross, discount, net, tax, net + tax);
    }

    private static LineAmounts Inclusive(decimal gross, decimal discount, decimal net, decimal rate)
    {
        // Only taxable is rounded and tax is the remainder, so taxable plus tax always equals net
        // with no rounding gap. Net 115 at 0.15 gives taxable 100 and tax 15.
        var taxable = Common.FinancialRounding.Round(net / (1m + rate));
        var tax = net - taxable;
        return new LineAmounts(gross, discount, taxable, tax, net);
    }
}
