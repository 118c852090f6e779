/*
 * Builds the monthly invoice run and the overdue sweep as two transactional commands. The monthly
 * handler finds which corporate customers have pending, approved service jobs dated in the month.
 * It then sends one consolidated-invoice command per customer through the dispatcher, collecting
 * either the invoice reference and total or the failure message. The overdue handler loads open
 * invoices past their due date, asks each to mark itself overdue and saves once.
 */
#nullable enable
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Behaviors;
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
/// Monthly billing workflow. For a given (year, month), we:
///   1. Find every corporate customer with ≥1 ServiceTransaction in the period
///      and billing_status = pending (approved & unbilled).
///   2. Generate a consolidated invoice for each one.
///
/// Individual customers have no CorporateCustomer row, so their transactions
/// stay pending here.
/// </summary>
[RequirePermission("Billing.Generate")]
public sealed record GenerateMonthlyInvoicesCommand(int Year, int Month)
    : ITransactionalCommand<IReadOnlyList<MonthlyBillingResult>>;

/// <summary>
/// Either InvoiceReference and GrandTotal come from a created invoice with Error null, or
/// the reference is null, the total is 0 and Error holds the exception message.
/// </summary>
public sealed record MonthlyBillingResult(
    int CorporateCustomerId,
    string CustomerName,
    string? InvoiceReference,
    decimal GrandTotal,
    string? Error);

public sealed class GenerateMonthlyInvoicesHandler
    : ICommandHandler<GenerateMonthlyInvoicesCommand, IReadOnlyList<MonthlyBillingResult>>
{
    private readonly IApplicationDbContext _db;
    private readonly IDispatcher _dispatcher;

    public GenerateMonthlyInvoicesHandler(IApplicationDbContext db, IDispatcher dispatcher)
    {
        _db = db;
        _dispatcher = dispatcher;
    }

    public async Task<IReadOnlyList<MonthlyBillingResult>> HandleAsync(
        GenerateMonthlyInvoicesCommand cmd, CancellationToken ct)
    {
        // End is the inclusive last day, so adding one day gives an exclusive upper bound at
        // midnight that still keeps jobs timed late on the last day. For month 2 of a non-leap
        // year, from is midnight on day 1 and to is midnight on day 1 of month 3.
        var period = DateRange.Month(cmd.Year, cmd.Month);
        var from = period.Start.ToDateTime(TimeOnly.MinValue);
        var to = period.End.AddDays(1).ToDateTime(TimeOnly.MinValue);

        // Group pending, active transactions by corporate customer.
        var customers = await _db.ServiceTransactions
            .Where(t => t.BillingStatus == BillingStatus.Pending
                     && t.Status == TransactionStatus.Active
                     && t.ServiceDate >= from && t.ServiceDate < to)
            .Select(t => new { t.CorporateCustomerId, t.CorporateCustomer!.NameEn })
            .Distinct()
            .ToListAsync(ct);

        // Find the period id if a billing period exists (nullable if not).
        var periodId = await _db.BillingPeriods
            .Where(p => p.StartDate == period.Start && p.EndDate == period.End)
            .Select(p => (int?)p.Id)
            .FirstOrDefaultAsync(ct);

        // The customer query is distinct on the id and name pair, so each customer gets one row
        // here and is invoiced at most once per run.
        var results = new List<MonthlyBillingResult>();
        foreach (var cust in customers)
        {
            try
            {
                // periodId stays null when no billing period matches the month's exact start and
                // end, and the command is sent with it anyway.
                var invoice = await _dispatcher.SendAsync(
                    new GenerateConsolidatedInvoiceCommand(
                        cust.CorporateCustomerId, period.Start, period.End, periodId), ct);
                results.Add(new MonthlyBillingResult(
                    cust.CorporateCustomerId, cust.NameEn, invoice.Summary.Reference, invoice.Summary.GrandTotal, null));
            }
            catch (DomainException ex)
            {
                // Only domain and validation failures are caught, so one bad customer is reported
                // and the loop continues; any other exception ends the whole run.
                results.Add(new MonthlyBillingResult(cust.CorporateCustomerId, cust.NameEn, null, 0m, ex.Message));
            }
            catch (ValidationFailedException ex)
            {
                results.Add(new MonthlyBillingResult(cust.CorporateCustomerId, cust.NameEn, null, 0m, ex.Message));
            }
        }

        return results;
    }
}

/// <summary>
/// Flip every Unpaid or PartiallyPaid invoice with a past due date to Overdue.
/// Returns the count of invoices updated.
/// </summary>
[RequirePermission("Billing.View")]
public sealed record MarkOverdueInvoicesCommand() : ITransactionalCommand<int>;

public sealed class MarkOverdueInvoicesHandler : ICommandHandler<MarkOverdueInvoicesCommand, int>
{
    private readonly IApplicationDbContext _db;
    private readonly IClock _clock;

    public MarkOverdueInvoicesHandler(IApplicationDbContext db, IClock clock)
    {
        _db = db;
        _clock = clock;
    }

    public async Task<int> HandleAsync(MarkOverdueInvoicesCommand cmd, CancellationToken ct)
    {
        // The same Riyadh date drives both the query filter and MarkOverdueIfDue, so the two
        // checks cannot disagree across midnight.
        var today = _clock.TodayInRiyadh;

        // Only Issued and PartiallyPaid invoices with a set due date that is past.
        var invoices = await _db.Invoices
            .Where(i => (i.Status == InvoiceStatus.Issued
                       || i.Status == InvoiceStatus.PartiallyPaid)
                     && i.DueDate < today
                     && i.BalanceDue > 0)
            .ToListAsync(ct);

        // Every loaded invoice is passed to the entity's own method, and the single
        // SaveChangesAsync after it persists all changes together.
        invoices.ForEach(i => i.MarkOverdueIfDue(today));
        await _db.SaveChangesAsync(ct);
        // The count is of invoices the query matched, not a count reported back by
        // MarkOverdueIfDue.
        return invoices.Count;
    }
}
