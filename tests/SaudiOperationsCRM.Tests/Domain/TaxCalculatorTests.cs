/* The VAT engine: exclusive and inclusive pricing, 2 dp rounding away from zero, and its refusals. */
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Services;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Tests.Domain;

public sealed class TaxCalculatorTests
{
    private readonly TaxCalculator _calculator = new();

    [Fact]
    public void Exclusive_pricing_adds_tax_on_the_net_after_discount() =>
        Assert.Equal(new LineAmounts(200m, 10m, 190m, 28.50m, 218.50m),
            _calculator.Calculate(2m, 100m, 10m, 0.15m, PricingMode.TaxExclusive));

    [Fact]
    public void Inclusive_pricing_splits_tax_out_of_the_price() =>
        Assert.Equal(new LineAmounts(100m, 0m, 86.96m, 13.04m, 100m),
            _calculator.Calculate(1m, 100m, 0m, 0.15m, PricingMode.TaxInclusive));

    [Fact]   // 0.125 rounds away from zero, not to even
    public void Tax_is_rounded_to_two_decimals_away_from_zero() =>
        Assert.Equal(0.13m, _calculator.Calculate(1m, 2.50m, 0m, 0.05m, PricingMode.TaxExclusive).TaxAmount);

    [Theory]
    [InlineData(0, 100, 0, 0.15, 0)]        // quantity must be positive
    [InlineData(1, -1, 0, 0.15, 0)]         // negative price
    [InlineData(1, 100, -1, 0.15, 0)]       // negative discount
    [InlineData(1, 100, 0, 15, 0)]          // rate given as a percentage
    [InlineData(1, 100, 100.01, 0.15, 0)]   // discount above the line amount
    [InlineData(1, 100, 0, 0.15, 99)]       // unknown pricing mode
    public void Invalid_inputs_are_refused(decimal qty, decimal price, decimal discount, decimal rate, int mode) =>
        Assert.Throws<BusinessRuleException>(() => _calculator.Calculate(qty, price, discount, rate, (PricingMode)mode));

    [Fact]
    public void Only_standard_category_may_carry_a_rate()
    {
        Assert.Throws<BusinessRuleException>(() => new TaxRate(1, TaxCategoryCode.Z, 0.15m).Validate());
        new TaxRate(1, TaxCategoryCode.S, 0.15m).Validate();
    }
}
