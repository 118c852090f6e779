/*
 * Carries a customer's statement of account for a date range: identity and VAT number, the forward
 * balance, the period's debit and credit totals, the closing balance, the ledger entries and the
 * seller's party details.
 */
using SaudiOperationsCRM.Application.Features.Billing;

namespace SaudiOperationsCRM.Application.Features.Payments;

/// <summary>
/// Structured statement of account.
/// </summary>
public sealed record StatementDto(
    int CustomerId,
    string CustomerName,
    string? CustomerNameAr,
    string? VatNumber,
    DateOnly From,
    DateOnly To,

    /// <summary>Balance before the From date (forward balance).</summary>
    decimal OpeningBalance,

    /// <summary>Debits during the period (new invoices).</summary>
    decimal TotalDebits,

    /// <summary>Credits during the period (payments received).</summary>
    decimal TotalCredits,

    /// <summary>Closing balance = OpeningBalance + TotalDebits − TotalCredits.</summary>
    decimal ClosingBalance,

    IReadOnlyList<LedgerEntryDto> Entries,
    PartyDto Seller);

/// <summary>
/// One customer's outstanding receivables split by overdue band, from not-yet-due to over 90 days;
/// Total is carried as given, not computed here.
/// </summary>
public sealed record AgingRowDto(
    int CustomerId,
    string CustomerName,
    decimal Current,          // not yet due
    decimal Days1To30,
    decimal Days31To60,
    decimal Days61To90,
    decimal Over90,
    decimal Total);
