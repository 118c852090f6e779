/*
 * Checks VAT, commercial-registration and mobile strings against fixed whole-string patterns,
 * treating null as invalid.
 */
using System.Text.RegularExpressions;

namespace SaudiOperationsCRM.Domain.ValueObjects;

/// <summary>
/// Format checks for Saudi commercial identifiers.
/// VAT = 15 digits, starts and ends with 3. CR = 10 digits.
/// </summary>
public static partial class SaudiIdentifiers
{
    public static bool IsValidVatNumber(string? value) =>
        value is not null && VatRegex().IsMatch(value);

    public static bool IsValidCrNumber(string? value) =>
        value is not null && CrRegex().IsMatch(value);

    public static bool IsValidMobile(string? value) =>
        value is not null && MobileRegex().IsMatch(value);

    /// <summary>
    /// Exactly 15 digits whose first and last are 3; anchors reject spaces or extra characters, and
    /// \d also accepts non-ASCII Unicode digits.
    /// </summary>
    [GeneratedRegex(@"^3\d{13}3$")]
    private static partial Regex VatRegex();

    /// <summary>
    /// Exactly 10 digits, with no separators allowed.
    /// </summary>
    [GeneratedRegex(@"^\d{10}$")]
    private static partial Regex CrRegex();

    /// <summary>
    /// Literal +9665 then 8 digits, so a form without the plus prefix fails.
    /// </summary>
    [GeneratedRegex(@"^\+9665\d{8}$")]
    private static partial Regex MobileRegex();
}
