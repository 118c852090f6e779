/*
 * Emails an issued invoice's PDF to one recipient and records the attempt. HandleAsync loads the
 * tracked invoice, rejects unissued ones, picks the recipient and renders the PDF through
 * IInvoiceQueries, then sends it. It then writes a NotificationLog and, only on success, marks the
 * invoice emailed, saving both in one SaveChangesAsync call. A failed send returns false rather
 * than throwing.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>Emails the PDF of an issued invoice to the customer.</summary>
[RequirePermission("Billing.Issue")]
public sealed record SendInvoiceEmailCommand(int InvoiceId, string? OverrideRecipient = null) : ICommand<bool>;

/// <remarks>Recipient resolution: the override if given, otherwise an email of the customer's
/// contacts, <b>billing contacts</b> first, then primary contacts.</remarks>
public sealed class SendInvoiceEmailHandler : ICommandHandler<SendInvoiceEmailCommand, bool>
{
    private readonly IApplicationDbContext _db;
    private readonly IInvoiceQueries _queries;
    private readonly IEmailSender _email;
    private readonly IClock _clock;

    public SendInvoiceEmailHandler(IApplicationDbContext db, IInvoiceQueries queries, IEmailSender email, IClock clock)
    {
        _db = db;
        _queries = queries;
        _email = email;
        _clock = clock;
    }

    public async Task<bool> HandleAsync(SendInvoiceEmailCommand cmd, CancellationToken ct)
    {
        // Loaded with tracking so that MarkEmailed below is persisted by SaveChangesAsync.
        var invoice = await _db.Invoices.FirstOrDefaultAsync(i => i.Id == cmd.InvoiceId, ct)
                      ?? throw new NotFoundException(nameof(Domain.Entities.Billing.Invoice), cmd.InvoiceId);
        if (!invoice.IsIssued)
            throw new BusinessRuleException("Invoice.NotIssued", "Only issued invoices can be emailed to the customer.");

        // Descending order on a boolean puts true first, so a billing contact beats a primary one.
        // For example, a customer with billing contact A and primary contact B resolves to A. The
        // throw fires when the query finds no contact for the customer.
        var recipient = cmd.OverrideRecipient
                        ?? await _db.CustomerContacts
                            .Where(c => c.CorporateCustomerId == invoice.CorporateCustomerId)
                            .OrderByDescending(c => c.IsBilling)
                            .ThenByDescending(c => c.IsPrimary)
                            .Select(c => c.Email)
                            .FirstOrDefaultAsync(ct)
                        ?? throw new BusinessRuleException("Invoice.NoRecipient", "The customer has no billing contact email.");

        // Re-reads the invoice untracked through GetAsync, so the PDF is built from the data
        // stored in the database.
        var (pdf, fileName) = await _queries.GetPdfAsync(invoice.Id, ct);

        var subject = $"Tax Invoice {invoice.InvoiceNumber} – SAR {invoice.GrandTotal:N2}";
        // The subject shows GrandTotal while the body shows BalanceDue, so a partly paid invoice
        // shows two different amounts.
        var body = $"<p>Dear {invoice.CustomerNameEn},</p><p>Please find attached consolidated tax invoice <b>{invoice.InvoiceNumber}</b> for the period {invoice.PeriodStart:dd/MM/yyyy} – {invoice.PeriodEnd:dd/MM/yyyy}. Amount due: <b>SAR {invoice.BalanceDue:N2}</b>, due {invoice.DueDate:dd/MM/yyyy}.</p>";
        var (sent, error) = await _email.SendAsync(recipient, subject, body,
            [new EmailAttachment(fileName, pdf, "application/pdf")], ct);

        // The log entry is added for both outcomes. SentAt is set only when the send succeeds, and
        // Error holds whatever SendAsync returned.
        _db.NotificationLogs.Add(new NotificationLog
        {
            Channel = NotificationChannel.Email, Recipient = recipient, Subject = subject,
            RelatedEntity = nameof(Domain.Entities.Billing.Invoice), RelatedEntityId = invoice.Id,
            Status = sent ? NotificationStatus.Sent : NotificationStatus.Failed,
            SentAt = sent ? _clock.UtcNow : null, Error = error
        });
        if (sent) invoice.MarkEmailed(_clock.UtcNow);
        await _db.SaveChangesAsync(ct);
        return sent;
    }
}
