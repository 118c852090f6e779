/*
 * Handles the invoice state transitions: each command loads the invoice with its lines and tax
 * breakdowns, calls one state method on the entity, saves and returns a summary. The handlers
 * supply the current user and clock to those methods, plus the segregation flag from
 * BillingOptions for approval. Cancel and issue also change the service transactions whose
 * InvoiceId points at the invoice, releasing or locking them in the same save as the state change.
 * Issue also gates on the e-invoicing service, draws a number and posts a ledger debit, then
 * records the e-invoicing outcome in a second save.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>
/// Its default of true is what invoice.Approve receives unless configuration sets it otherwise.
/// </summary>
public sealed class BillingOptions
{
    public bool EnforceSegregationOfDuties { get; set; } = true;
}

/// <summary>
/// Rejecting is guarded by the approve permission rather than a permission of its own, and
/// cancelling by the generate permission.
/// </summary>
[RequirePermission("Billing.Approve")]
public sealed record RejectInvoiceCommand(int InvoiceId, string Reason) : ITransactionalCommand<InvoiceSummaryDto>;

[RequirePermission("Billing.Generate")]
public sealed record CancelInvoiceCommand(int InvoiceId, string Reason) : ITransactionalCommand<InvoiceSummaryDto>;

[RequirePermission("Billing.Issue")]
public sealed record IssueInvoiceCommand(int InvoiceId) : ITransactionalCommand<InvoiceSummaryDto>;

/// <summary>
/// Reason must be non-empty and at most 500 characters; the cancel validator repeats the rule
/// because each validator is typed to one command.
/// </summary>
public sealed class RejectReasonValidator : AbstractValidator<RejectInvoiceCommand>
{
    public RejectReasonValidator() => RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
}

public sealed class CancelReasonValidator : AbstractValidator<CancelInvoiceCommand>
{
    public CancelReasonValidator() => RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
}

/// <summary>
/// Submit, approve, reject, cancel and issue handlers for invoices. Each
/// transition is applied by the invoice entity and saved on its own.
/// </summary>
public sealed class InvoiceWorkflowHandlers(
    IApplicationDbContext db,
    ICurrentUser user,
    IClock clock,
    IDocumentNumberGenerator numbers,
    ILedgerPostingService ledger,
    IZatcaInvoiceService zatca,
    BillingOptions options)
    : ICommandHandler<SubmitInvoiceCommand, InvoiceSummaryDto>,
        ICommandHandler<ApproveInvoiceCommand, InvoiceSummaryDto>,
        ICommandHandler<RejectInvoiceCommand, InvoiceSummaryDto>,
        ICommandHandler<CancelInvoiceCommand, InvoiceSummaryDto>,
        ICommandHandler<IssueInvoiceCommand, InvoiceSummaryDto>
{
    /// <summary>
    /// Lines and tax breakdowns are loaded eagerly so the entity's transition methods and the
    /// summary mapping see them; an unknown id throws NotFoundException instead of returning null.
    /// </summary>
    private async Task<Domain.Entities.Billing.Invoice> LoadAsync(int id, CancellationToken ct) =>
        await db.Invoices.Include(i => i.Lines).Include(i => i.TaxBreakdowns)
            .FirstOrDefaultAsync(i => i.Id == id, ct) ?? throw new NotFoundException("Invoice", id);

    public async Task<InvoiceSummaryDto> HandleAsync(SubmitInvoiceCommand cmd, CancellationToken ct)
    {
        var invoice = await LoadAsync(cmd.InvoiceId, ct);
        // SaveChangesAsync runs only after the transition returns, so a transition that throws
        // persists nothing.
        invoice.SubmitForApproval(user.UserName, clock.UtcNow);
        await db.SaveChangesAsync(ct);
        return BillingMappings.ToSummary(invoice);
    }

    public async Task<InvoiceSummaryDto> HandleAsync(ApproveInvoiceCommand cmd, CancellationToken ct)
    {
        var invoice = await LoadAsync(cmd.InvoiceId, ct);
        // Segregation of duties: the approver must not be the one who submitted.
        invoice.Approve(user.UserName, clock.UtcNow, options.EnforceSegregationOfDuties);
        await db.SaveChangesAsync(ct);
        return BillingMappings.ToSummary(invoice);
    }

    public async Task<InvoiceSummaryDto> HandleAsync(RejectInvoiceCommand cmd, CancellationToken ct)
    {
        var invoice = await LoadAsync(cmd.InvoiceId, ct);
        invoice.Reject(user.UserName, cmd.Reason);
        await db.SaveChangesAsync(ct);
        return BillingMappings.ToSummary(invoice);
    }

    public async Task<InvoiceSummaryDto> HandleAsync(CancelInvoiceCommand cmd, CancellationToken ct)
    {
        var invoice = await LoadAsync(cmd.InvoiceId, ct);
        // Cancel runs first, so transactions are released only once the cancellation itself has
        // succeeded; both changes are written by the single SaveChangesAsync below.
        invoice.Cancel(user.UserName, cmd.Reason, clock.UtcNow);

        // The locked transactions return to the uninvoiced pool so they can be billed again.
        var transactions = await db.ServiceTransactions.Where(t => t.InvoiceId == invoice.Id).ToListAsync(ct);
        foreach (var transaction in transactions) transaction.ReleaseFromInvoice(invoice.Id);

        await db.SaveChangesAsync(ct);
        return BillingMappings.ToSummary(invoice);
    }

    /// <summary>
    /// Issues an invoice: assigns the number, marks its transactions invoiced and
    /// records a CustomerInvoice debit for the grand total against the customer's account, dated
    /// the invoice date, then records the ZATCA outcome.
    /// </summary>
    public async Task<InvoiceSummaryDto> HandleAsync(IssueInvoiceCommand cmd, CancellationToken ct)
    {
        var invoice = await LoadAsync(cmd.InvoiceId, ct);
        // ZATCA — gate issuance on clearance/reporting per the type. This runs BEFORE a
        // number is allocated, so a blocked issue leaves no burned sequence gap.
        var decision = zatca.CanIssue(invoice.ZatcaInvoiceType);
        if (!decision.CanIssue) throw new BusinessRuleException("Zatca.ClearanceRequired", decision.Message);

        var number = await numbers.NextAsync(DocumentTypes.Invoice, ct);
        invoice.Issue(number, clock.TodayInRiyadh, user.UserName, clock.UtcNow);

        // Flip exactly the transactions tied to this invoice (scoped by InvoiceId) to invoiced.
        var transactions = await db.ServiceTransactions.Where(t => t.InvoiceId == invoice.Id).ToListAsync(ct);
        // Assert the active invoice lines still match these transactions before locking.
        if (!invoice.Lines.Where(l => l.IsActive).Select(l => l.ServiceTransactionId).Distinct()
                .ToHashSet().SetEquals(transactions.Select(t => t.Id)))
        {
            // The distinct ids of active lines are compared as a set with the transaction ids.
            // Lines pointing at 7, 7 and 9 match transactions 7 and 9. A transaction 10 that is
            // tied here but has no active line fails the check.
            throw new BusinessRuleException("Billing.Mismatch",
                "Invoice lines no longer match the locked transactions; regenerate the invoice.");
        }
        // Each transaction is stamped with the new number as well as the invoice id.
        foreach (var transaction in transactions) transaction.MarkInvoiced(invoice.Id, number);

        // The entry debits GrandTotal and credits zero, and its description shows PeriodStart to
        // PeriodEnd in dd/MM/yyyy form.
        await ledger.PostAsync(invoice.CorporateCustomerId, LedgerEntryType.CustomerInvoice,
            "Invoice", invoice.Id, number,
            $"Consolidated invoice {invoice.PeriodStart:dd/MM/yyyy}–{invoice.PeriodEnd:dd/MM/yyyy}",
            invoice.GrandTotal, 0m, invoice.InvoiceDate, ct);
        // This save commits the number, the state change, the transaction locks and the ledger
        // entry before the e-invoicing call, so that call's outcome needs a second save.
        await db.SaveChangesAsync(ct);

        // ZATCA — record the clearance/reporting outcome.
        var zatcaResult = await zatca.ProcessAsync(ZatcaDocumentType.Invoice, invoice.Id, ct);
        // A NotSubmitted result records which integration mode skipped submission; any other
        // result records the status name itself.
        invoice.SetZatcaStatus(zatcaResult,
            zatcaResult == ZatcaStatus.NotSubmitted
                ? $"Not submitted to ZATCA for clearance/reporting (integration mode: {zatca.Mode})."
                : $"ZATCA status: {zatcaResult}.");
        await db.SaveChangesAsync(ct);
        return BillingMappings.ToSummary(invoice);
    }
}
