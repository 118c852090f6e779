/*
 * Gathers a corporate customer's completed, unbilled service transactions for a date range, along
 * with the customer, the default issuing company, a lookup of all business divisions and an empty
 * draft invoice. BuildAsync only reads data. The caller adds each transaction to the returned
 * draft using the division dictionary, and decides whether to persist. The tracking flag picks
 * tracked or no-tracking queries for the customer, company and transactions, so callers that save
 * can modify those entities.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>
/// Shared assembly for a customer's consolidated invoice: every completed,
/// unbilled transaction in the period across all divisions.
/// </summary>
public sealed class ConsolidatedInvoiceBuilder
{
    private IApplicationDbContext _db;
    private IClock _clock;

    public ConsolidatedInvoiceBuilder(IApplicationDbContext db, IClock clock)
    {
        _db = db;
        _clock = clock;
    }

    /// <summary>
    /// Throws NotFoundException when the customer is missing, and BusinessRuleException when there
    /// is no default company or no matching transaction. Divisions are always read untracked.
    /// </summary>
    public async Task<(Invoice Invoice, CorporateCustomer Customer, Company Company, List<ServiceTransaction> Transactions, Dictionary<int, BusinessDivision> Divisions)> BuildAsync(int customerId, DateRange period, int? billingPeriodId, DateOnly? invoiceDate, string draftReference, bool tracking, CancellationToken ct)
    {
        period.Validate();

        var query = _db.CorporateCustomers.Include(c => c.Addresses);
        var customer = tracking ? await query.FirstOrDefaultAsync(c => c.Id == customerId, ct) : await query.AsNoTracking().FirstOrDefaultAsync(c => c.Id == customerId, ct);
        if (customer == null)
        {
            throw new NotFoundException("CorporateCustomer", customerId);
        }
        var company = tracking ? await _db.Companies.FirstOrDefaultAsync(c => c.IsDefault, ct) : await _db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.IsDefault, ct);
        if (company == null)
        {
            throw new BusinessRuleException("Billing.NoCompany", "The issuing company profile is not configured.");
        }
        // The range is half-open over whole days. A period of 1 to 31 January gives from = 1
        // January 00:00 and to = 1 February 00:00, so a job at 31 January 23:30 is included.
        var from = period.Start.ToDateTime(TimeOnly.MinValue);
        var to = period.End.AddDays(1).ToDateTime(TimeOnly.MinValue);
        // Only jobs not yet linked to any invoice qualify, and they come back ordered by service
        // date so the caller adds them in date order.
        var transactions = await (tracking ? _db.ServiceTransactions.Include(t => t.Lines) : _db.ServiceTransactions.Include(t => t.Lines).AsNoTracking()).Where(t => t.CorporateCustomerId == customerId && t.Status == TransactionStatus.Active && t.BillingStatus == BillingStatus.Pending && t.InvoiceId == null && t.ServiceDate >= from && t.ServiceDate < to).OrderBy(t => t.ServiceDate).ToListAsync(ct);
        if (transactions.Count == 0)
        {
            throw new BusinessRuleException("Billing.NothingToBill", $"No completed, unbilled transactions for {customer.NameEn} between {period.Start:dd/MM/yyyy} and {period.End:dd/MM/yyyy}.");
        }
        var divisions = await _db.BusinessDivisions.AsNoTracking().ToDictionaryAsync(d => d.Id, ct);
        // Prefers the default billing address, otherwise the first destination address. If neither
        // exists, the draft gets a null address line.
        var address = customer.Addresses.FirstOrDefault(a => a.Type == AddressType.Billing && a.IsDefault) ?? customer.Addresses.FirstOrDefault(a => a.Type == AddressType.Shipping);
        // Without an invoice date, the clock's Riyadh today is used. The customer's outstanding
        // balance is taken as it stands at build time.
        Invoice draft = Invoice.CreateDraft(draftReference, company, customer, period, billingPeriodId, invoiceDate ?? _clock.TodayInRiyadh, customer.OutstandingBalance, address?.SingleLine, ZatcaInvoiceType.Standard);
        return (draft, customer, company, transactions, divisions);
    }
}
