/*
 * Posts one customer-ledger line. It rejects an entry that has both a debit and a credit, and
 * throws NotFoundException when the corporate customer is missing. The customer applies the
 * rounded movement and returns the new balance, which is stamped on the line. The entry is only
 * added to the context; nothing is saved here.
 */
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Billing;

namespace SaudiOperationsCRM.Application.Services;

/// <summary>Appends customer-ledger lines with a running balance. The balance is computed and
/// stored at write time, so each line carries the customer's balance after that movement.
/// Callers own the transaction and the save.</summary>
public sealed class LedgerPostingService : ILedgerPostingService
{
    private readonly IApplicationDbContext _db;
    public LedgerPostingService(IApplicationDbContext db) => _db = db;

    public async Task<CustomerLedgerEntry> PostAsync(int customerId,
        Domain.Enums.LedgerEntryType type, string referenceType, int referenceId,
        string referenceNumber, string description, decimal debit, decimal credit,
        DateOnly entryDate, CancellationToken cancellationToken = default)
    {
        // Both sides zero passes this check, so a zero-value line can still be posted.
        if (debit > 0m && credit > 0m)
            throw new Domain.Exceptions.BusinessRuleException("Ledger.BothSides",
                "A ledger entry is either a debit or a credit.");

        var customer = await _db.CorporateCustomers.FindAsync([customerId], cancellationToken)
            ?? throw new Common.NotFoundException("CorporateCustomer", customerId);

        // Rounding happens before the customer applies the movement, and the entry stores the same
        // rounded values. So the stored Debit and Credit always match the movement behind
        // RunningBalance.
        var running = customer.ApplyLedgerMovement(
            Domain.Common.FinancialRounding.Round(debit),
            Domain.Common.FinancialRounding.Round(credit));

        var entry = new CustomerLedgerEntry
        {
            CorporateCustomerId = customerId,
            EntryDate = entryDate,
            EntryType = type,
            ReferenceType = referenceType,
            ReferenceId = referenceId,
            ReferenceNumber = referenceNumber,
            Description = description,
            Debit = Domain.Common.FinancialRounding.Round(debit),
            Credit = Domain.Common.FinancialRounding.Round(credit),
            RunningBalance = running,
        };
        // The entry is only staged here and reaches the database when the caller saves.
        _db.CustomerLedgers.Add(entry);
        return entry;
    }
}
