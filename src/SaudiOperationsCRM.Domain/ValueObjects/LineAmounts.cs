/*
 * Holds one line's computed amounts and sums lines field by field into document totals.
 */
namespace SaudiOperationsCRM.Domain.ValueObjects;

/// <summary>Computed line totals: the immutable result of the tax engine.</summary>
public sealed record LineAmounts(
    decimal GrossAmount,
    decimal DiscountAmount,
    decimal TaxableAmount,
    decimal TaxAmount,
    decimal TotalAmount)
{
    /// <summary>
    /// Starting point for folding lines with Add, since every field is zero.
    /// </summary>
    public static LineAmounts Zero { get; } = new(0m, 0m, 0m, 0m, 0m);

    /// <summary>
    /// Adds each field into a new record and leaves both operands unchanged.
    /// </summary>
    public LineAmounts Add(LineAmounts other) => new(
        GrossAmount + other.GrossAmount,
        DiscountAmount + other.DiscountAmount,
        TaxableAmount + other.TaxableAmount,
        TaxAmount + other.TaxAmount,
        TotalAmount + other.TotalAmount);
}
