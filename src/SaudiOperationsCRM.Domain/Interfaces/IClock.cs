/*
 * The domain's view of time and of the VAT engine, so entities and services can be tested with fixed
 * values. SystemClock and TaxCalculator are the implementations.
 */
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Interfaces;

public interface IClock
{
    DateTime UtcNow { get; }

    /// <summary>The calendar date in Riyadh (UTC+3).</summary>
    DateOnly TodayInRiyadh { get; }
}

public interface ITaxCalculator
{
    LineAmounts Calculate(decimal quantity, decimal unitPrice, decimal discountAmount, decimal vatRate, PricingMode pricingMode);
}
