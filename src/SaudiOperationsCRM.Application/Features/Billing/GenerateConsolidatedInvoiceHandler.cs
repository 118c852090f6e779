/*
 * Generates a draft consolidated invoice for one corporate customer and period. It first rejects
 * the request if an unissued invoice overlaps the period, then has the builder assemble the
 * invoice from the customer's transactions. It saves twice: once so the invoice has an id, then
 * again after linking each transaction and adding one tax audit row per tax breakdown.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed class GenerateConsolidatedInvoiceHandler : ICommandHandler<GenerateConsolidatedInvoiceCommand, InvoiceDetailDto>
{
    private readonly IApplicationDbContext _db;
    private readonly ConsolidatedInvoiceBuilder _builder;
    private readonly IDocumentNumberGenerator _numbers;
    private readonly IClock _clock;

    public GenerateConsolidatedInvoiceHandler(IApplicationDbContext db, ConsolidatedInvoiceBuilder builder,
        IDocumentNumberGenerator numbers, IClock clock)
    { _db = db; _builder = builder; _numbers = numbers; _clock = clock; }

    public async Task<InvoiceDetailDto> HandleAsync(GenerateConsolidatedInvoiceCommand cmd, CancellationToken ct)
    {
        var period = new DateRange(cmd.PeriodStart, cmd.PeriodEnd).Validate();

        // One unissued invoice per customer per period.
        var openDraft = await _db.Invoices.Where(i => i.CorporateCustomerId == cmd.CustomerId
                && (i.Status == InvoiceStatus.Draft || i.Status == InvoiceStatus.PendingApproval || i.Status == InvoiceStatus.Approved)
                && i.PeriodStart <= period.End && i.PeriodEnd >= period.Start)
            .Select(i => i.DraftReference).FirstOrDefaultAsync(ct);
        // Overlap is inclusive at both ends: an open invoice for 1–31 Jan blocks a new 31 Jan–28
        // Feb period, because 1 Jan <= 28 Feb and 31 Jan >= 31 Jan.
        if (openDraft is not null)
            throw new BusinessRuleException("Billing.OpenInvoiceExists",
                $"Unissued invoice {openDraft} already covers this period. Issue or cancel it before generating another.");

        // The second tuple element is discarded, and divisions is looked up by each transaction's
        // division id below.
        var (invoice, _, company, transactions, divisions) = await _builder.BuildAsync(
            cmd.CustomerId, period, cmd.BillingPeriodId, cmd.InvoiceDate,
            await _numbers.NextAsync(DocumentTypes.InvoiceDraft, ct), tracking: true, ct);

        invoice.Notes = cmd.Notes;
        // A document with any live commercial data in it is not demo.
        invoice.IsDemoData = transactions.All(t => t.IsDemoData);
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(ct); // assign the id the sources link to

        // This needs the id from the first save, which each transaction stores as its draft
        // invoice link.
        foreach (var t in transactions)
        {
            invoice.AddTransaction(t, divisions[t.BusinessDivisionId]);
            t.MarkOnDraftInvoice(invoice.Id);
        }
        // Each audit row's LineCount counts only active lines with the same category and rate. For
        // example, a taxable amount of 1000 with VAT of 150 gives a TotalAmount of 1150.
        foreach (var breakdown in invoice.TaxBreakdowns)
            _db.TaxCalculationAudits.Add(new TaxCalculationAudit
            {
                DocumentType = "Invoice", DocumentId = invoice.Id, DocumentReference = invoice.DraftReference,
                PricingMode = invoice.PricingMode,
                TaxCategory = breakdown.TaxCategory, VatRate = breakdown.VatRate,
                TaxableAmount = breakdown.TaxableAmount, VatAmount = breakdown.VatAmount,
                TotalAmount = breakdown.TaxableAmount + breakdown.VatAmount,
                LineCount = invoice.Lines.Count(l => l.IsActive && l.TaxCategory == breakdown.TaxCategory && l.VatRate == breakdown.VatRate),
                CalculatedAt = _clock.UtcNow
            });
        await _db.SaveChangesAsync(ct);

        // The new draft's detail is returned with no payments and no QR code.
        return BillingMappings.ToDetail(invoice, company, [], null);
    }
}
