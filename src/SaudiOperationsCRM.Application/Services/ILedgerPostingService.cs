/*
 * Each post records debit and credit amounts against one customer and a date. It is tied to its
 * source by reference type, id and number, and returns the created ledger entry.
 */
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>Appends customer ledger entries; maintains a running external balance per customer.</summary>
public interface ILedgerPostingService
{
    Task<CustomerLedgerEntry> PostAsync(
        int customerId,
        LedgerEntryType type,
        string referenceType,
        int referenceId,
        string referenceNumber,
        string description,
        decimal debit,
        decimal credit,
        DateOnly entryDate,
        CancellationToken cancellationToken = default);
}
