/*
 * Argument rules used by the entities and the tax engine, each failing with a BusinessRuleException,
 * and the single money-rounding rule: two decimals, midpoints away from zero.
 */
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Common;

public static class Guard
{
    /// <summary>Returns the value when it holds a non-blank text.</summary>
    public static string NotEmpty(string? value, string name) =>
        string.IsNullOrWhiteSpace(value)
            ? throw new BusinessRuleException("Validation.Required", $"{name} is required.")
            : value;

    public static decimal Positive(decimal value, string name) =>
        value > 0m ? value : throw new BusinessRuleException("Validation.Positive", $"{name} must be greater than zero.");

    public static decimal NotNegative(decimal value, string name) =>
        value >= 0m ? value : throw new BusinessRuleException("Validation.Negative", $"{name} cannot be negative.");
}

public static class FinancialRounding
{
    /// <summary>2 decimals, MidpointRounding.AwayFromZero: 0.125 gives 0.13 and -0.125 gives -0.13.</summary>
    public static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
