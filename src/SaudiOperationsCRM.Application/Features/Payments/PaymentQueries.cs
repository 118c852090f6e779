/*
 * Answers read-only billing questions straight from the database context, without tracking any
 * entities. Payments are listed with optional customer and text filters, and a single payment can
 * be expanded into a receipt showing its invoice allocations and ledger balance. Statements replay
 * ledger entries for a date range, starting from the balance recorded before that range. Aging
 * loads open invoices and groups them per customer in memory. The clock is used only for aging,
 * and receipts and statements both need a company row marked as the default seller.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Payments;

public sealed class PaymentQueries : IPaymentQueries
{
    private readonly IApplicationDbContext _db;
    private readonly IClock _clock;

    public PaymentQueries(IApplicationDbContext db, IClock clock)
    {
        _db = db;
        _clock = clock;
    }

    public Task<PagedResult<PaymentListItemDto>> ListAsync(int? customerId, PageRequest page, CancellationToken ct = default)
    {
        IQueryable<Payment> q = _db.Payments.AsNoTracking();
        if (customerId.HasValue) q = q.Where(p => p.CorporateCustomerId == customerId);
        // The search text is matched against the receipt number, the optional reference, or the
        // customer's English name.
        if (!string.IsNullOrWhiteSpace(page.Search))
            q = q.Where(p => p.ReceiptNumber.Contains(page.Search!)
                          || (p.Reference != null && p.Reference.Contains(page.Search!))
                          || p.CorporateCustomer.NameEn.Contains(page.Search!));

        // Sorting by descending Id puts the newest payments first and gives paging a stable order.
        return q.OrderByDescending(p => p.Id)
            .Select(p => new PaymentListItemDto(p.Id, p.ReceiptNumber, p.PaymentDate, p.CorporateCustomer.NameEn,
                p.Method, p.Amount, p.AllocatedAmount, p.Reference, p.Status))
            .ToPagedAsync(page, ct);
    }

    public async Task<ReceiptDto> GetReceiptAsync(int paymentId, CancellationToken ct = default)
    {
        // A missing payment raises NotFoundException rather than returning null.
        Payment p = await _db.Payments.AsNoTracking()
            .Include(x => x.CorporateCustomer)
            .Include(x => x.Allocations).ThenInclude(a => a.Invoice)
            .FirstOrDefaultAsync(x => x.Id == paymentId, ct)
            ?? throw new NotFoundException(nameof(Payment), paymentId);

        // FirstAsync throws if no company is flagged IsDefault.
        Company seller = await _db.Companies.AsNoTracking().FirstAsync(c => c.IsDefault, ct);
        // Reads the running balance from the ledger entry posted for this payment, and yields 0 if
        // no such entry exists.
        decimal balance = await _db.CustomerLedgers
            .Where(l => l.ReferenceType == "Payment" && l.ReferenceId == p.Id)
            .Select(l => l.RunningBalance).FirstOrDefaultAsync(ct);

        return new ReceiptDto(p.Id, p.ReceiptNumber, p.PaymentDate, p.Method, p.Amount, p.AllocatedAmount,
            p.UnallocatedAmount, p.Reference, p.CorporateCustomer.NameEn, p.CorporateCustomer.NameAr,
            p.CorporateCustomer.VatNumber, Billing.BillingMappings.ToParty(seller),
            p.Allocations.Select(a => new ReceiptAllocationDto(a.Invoice.InvoiceNumber ?? a.Invoice.DraftReference, a.Amount, a.Invoice.BalanceDue)).ToList(),
            balance);
    }

    public async Task<StatementDto> GetStatementAsync(int customerId, DateOnly from, DateOnly to, CancellationToken ct = default)
    {
        CorporateCustomer c = await _db.CorporateCustomers.AsNoTracking().FirstOrDefaultAsync(x => x.Id == customerId, ct)
            ?? throw new NotFoundException(nameof(CorporateCustomer), customerId);

        // The opening balance is the running balance of the last entry, by Id, dated before the
        // start date, or 0 if there is none.
        decimal opening = await _db.CustomerLedgers
            .Where(l => l.CorporateCustomerId == customerId && l.EntryDate < from)
            .OrderByDescending(l => l.Id).Select(l => l.RunningBalance).FirstOrDefaultAsync(ct);

        List<CustomerLedgerEntry> entries = await _db.CustomerLedgers.AsNoTracking()
            .Where(l => l.CorporateCustomerId == customerId && l.EntryDate >= from && l.EntryDate <= to)
            .OrderBy(l => l.Id).ToListAsync(ct);

        // For example, an opening of 1000, then a debit of 500, then a credit of 200 gives running
        // values of 1500 and 1300.
        decimal running = opening;
        var rows = entries.Select(e => { running += e.Debit - e.Credit;
            // ToList runs the lambda at once, so running already holds the closing balance when it
            // is passed to the result below.
            return new LedgerEntryDto(e.EntryDate, e.EntryType, e.ReferenceNumber, e.Description, e.Debit, e.Credit, running); }).ToList();

        Company seller = await _db.Companies.AsNoTracking().FirstAsync(x => x.IsDefault, ct);
        return new StatementDto(c.Id, c.NameEn, c.NameAr, c.VatNumber, from, to, opening,
            rows.Sum(r => r.Debit), rows.Sum(r => r.Credit), running, rows, Billing.BillingMappings.ToParty(seller));
    }

    public async Task<IReadOnlyList<AgingRowDto>> GetAgingAsync(int? customerId, CancellationToken ct = default)
    {
        // Age only open, receivable invoices.
        DateOnly today = _clock.TodayInRiyadh;
        IQueryable<Invoice> open = _db.Invoices.AsNoTracking()
            .Where(i => i.BalanceDue > 0 && (i.Status == InvoiceStatus.Issued
                                          || i.Status == InvoiceStatus.Overdue
                                          || i.Status == InvoiceStatus.PartiallyPaid));
        if (customerId.HasValue) open = open.Where(i => i.CorporateCustomerId == customerId);

        var rows = await open.Select(i => new
            {
                i.CorporateCustomerId, i.CustomerNameEn, i.DueDate, i.BalanceDue
            }).ToListAsync(ct);

        // Rows are grouped in memory because the buckets use a local function that cannot be
        // translated to SQL.
        return rows.GroupBy(i => new { i.CorporateCustomerId, i.CustomerNameEn })
            .Select(g =>
            {
                // Days overdue are today minus the due date. An invoice with no due date counts as
                // 0 days and falls in the first bucket. An invoice due 45 days ago lands in the
                // 31–60 bucket.
                decimal Bucket(int min, int max)
                    => g.Where(i => { int d = today.DayNumber - i.DueDate.GetValueOrDefault(today).DayNumber;
                                      return d >= min && d <= max; })
                        .Sum(i => i.BalanceDue);

                return new AgingRowDto(g.Key.CorporateCustomerId, g.Key.CustomerNameEn,
                    Bucket(int.MinValue, 0), Bucket(1, 30), Bucket(31, 60),
                    Bucket(61, 90), Bucket(91, int.MaxValue), g.Sum(i => i.BalanceDue));
            })
            .OrderByDescending(r => r.Total).ToList();
    }
}
