/*
 * Records a customer payment: the command is validated, the customer is loaded, and a payment is
 * created with a new RCT receipt number and saved. It is then spread over the customer's open
 * invoices, either exactly as listed or oldest due first. The full amount is posted to the ledger,
 * and a receipt is returned with the customer, default company, allocations and running balance.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Payments;

[RequirePermission("Payments.Record")]
public sealed record RecordPaymentCommand(
    int CustomerId,
    DateOnly PaymentDate,
    PaymentMethod Method,
    decimal Amount,
    string? Reference,
    string? BankName,
    string? Notes,
    IReadOnlyList<AllocationInput> Allocations,
    bool AutoAllocate = true) : ITransactionalCommand<ReceiptDto>;

public sealed class RecordPaymentValidator : AbstractValidator<RecordPaymentCommand>
{
    public RecordPaymentValidator()
    {
        RuleFor(x => x.CustomerId).GreaterThan(0);
        // Amount must be positive with at most 18 digits and 2 decimals; trailing zeros are
        // ignored in the scale check, so 10.500 passes.
        RuleFor(x => x.Amount).GreaterThan(0).PrecisionScale(18, 2, true);
        RuleFor(x => x.Reference).NotEmpty()
            .When(x => x.Method != PaymentMethod.Cash)
            .WithMessage("Reference is required for non-cash payments.");
        // Null allocations pass; otherwise their sum may equal but not exceed the amount, so 600 +
        // 400 against 1000 passes and 600 + 500 fails.
        RuleFor(x => x).Must(x => x.Allocations is null || x.Allocations.Sum(a => a.Amount) <= x.Amount)
            .WithMessage("Allocations exceed the payment amount.");
        RuleForEach(x => x.Allocations).ChildRules(a => a.RuleFor(y => y.Amount).GreaterThan(0));
    }
}

public sealed class RecordPaymentHandler(
    IApplicationDbContext db,
    IDocumentNumberGenerator numbers,
    ILedgerPostingService ledger,
    IClock clock) : ICommandHandler<RecordPaymentCommand, ReceiptDto>
{
    public async Task<ReceiptDto> HandleAsync(RecordPaymentCommand cmd, CancellationToken ct)
    {
        var customer = await db.CorporateCustomers.FirstOrDefaultAsync(c => c.Id == cmd.CustomerId, ct)
            ?? throw new NotFoundException(nameof(Domain.Entities.Crm.CorporateCustomer), cmd.CustomerId);

        // The receipt number is drawn before the payment exists, and the payment is saved at once
        // because the ledger posting below uses payment.Id.
        var payment = Domain.Entities.Billing.Payment.Record(
            await numbers.NextAsync(DocumentTypes.Receipt, ct), customer.Id,
            cmd.PaymentDate, cmd.Method, cmd.Amount, cmd.Reference, cmd.BankName, cmd.Notes);
        db.Payments.Add(payment);
        await db.SaveChangesAsync(ct);

        // Open invoices, oldest due first.
        var openInvoices = await db.Invoices
            .Where(i => i.CorporateCustomerId == customer.Id &&
                        (i.Status == InvoiceStatus.Issued ||
                         i.Status == InvoiceStatus.PartiallyPaid ||
                         i.Status == InvoiceStatus.Overdue))
            .OrderBy(i => i.DueDate).ThenBy(i => i.Id)
            .ToListAsync(ct);

        var allocations = new List<ReceiptAllocationDto>();

        // A non-empty allocation list takes precedence over AutoAllocate; each entry must name one
        // of this customer's open invoices, or the whole command throws.
        if (cmd.Allocations is { Count: > 0 })
        {
            foreach (var a in cmd.Allocations)
            {
                var invoice = openInvoices.FirstOrDefault(i => i.Id == a.InvoiceId)
                    ?? throw new Domain.Exceptions.BusinessRuleException("Payment.InvoiceNotPayable",
                        $"Invoice {a.InvoiceId} is not an open invoice of this customer.");
                payment.AllocateTo(invoice, a.Amount, clock.UtcNow);
                // The balance shown is read after AllocateTo runs on the invoice.
                allocations.Add(new ReceiptAllocationDto(invoice.InvoiceNumber, a.Amount, invoice.BalanceDue));
            }
        }
        else if (cmd.AutoAllocate)
        {
            // Walks invoices oldest due first, giving each min(unallocated, balance due) and
            // skipping zero balances; with 1000 and balances 600 then 700, the first takes 600
            // and, if 400 then remains, the second takes 400 and the loop stops.
            foreach (var invoice in openInvoices)
            {
                if (payment.UnallocatedAmount <= 0) break;
                var portion = Math.Min(payment.UnallocatedAmount, invoice.BalanceDue);
                if (portion <= 0) continue;
                payment.AllocateTo(invoice, portion, clock.UtcNow);
                allocations.Add(new ReceiptAllocationDto(invoice.InvoiceNumber, portion, invoice.BalanceDue));
            }
        }

        // The ledger is credited with the whole payment amount even when part stays unallocated,
        // and the entry is dated on the payment date rather than the clock.
        var entry = await ledger.PostAsync(customer.Id, LedgerEntryType.Payment, "Payment",
            payment.Id, payment.ReceiptNumber,
            $"Payment received ({cmd.Method}){(cmd.Reference is null ? "" : $" ref {cmd.Reference}")}",
            debit: 0, credit: payment.Amount, entryDate: cmd.PaymentDate, cancellationToken: ct);

        await db.SaveChangesAsync(ct);

        // FirstAsync throws when no company is flagged default, after all changes have already
        // been saved.
        var company = await db.Companies.AsNoTracking().FirstAsync(c => c.IsDefault, ct);
        return new ReceiptDto(payment.Id, payment.ReceiptNumber, payment.PaymentDate, payment.Method,
            payment.Amount, payment.AllocatedAmount, payment.UnallocatedAmount, payment.Reference,
            customer.NameEn, customer.NameAr, customer.VatNumber, company.ToParty(),
            allocations, entry.RunningBalance);
    }
}
