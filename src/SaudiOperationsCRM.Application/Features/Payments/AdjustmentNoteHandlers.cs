/*
 * Validates and issues credit and debit notes against a stored invoice. Both handlers follow the
 * same steps. PrepareAsync loads the invoice and resolves one tax rate per input line. The note is
 * built under a draft number, given its lines, issued under a final number and saved. It is then
 * posted to the customer ledger, audited per tax group and submitted to ZATCA, whose status is
 * saved last. SaveChangesAsync runs after each stage, because later stages need the note's Id.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Payments;

/// <summary>
/// Rejects a command with an empty or over-500-character reason or no lines, or with any line whose
/// quantity or unit price is not positive or whose description is blank; one bad line fails the
/// whole command.
/// </summary>
public sealed class IssueCreditNoteValidator : AbstractValidator<IssueCreditNoteCommand>
{
    public IssueCreditNoteValidator()
    {
        RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
        RuleFor(x => x.Lines).NotEmpty();
        RuleForEach(x => x.Lines).ChildRules(l =>
        {
            l.RuleFor(y => y.Quantity).GreaterThan(0);
            l.RuleFor(y => y.UnitPrice).GreaterThan(0);
            l.RuleFor(y => y.Description).NotEmpty();
        });
    }
}

/// <summary>
/// Holds the same rules as the credit-note validator; changing only one of them makes the two note
/// types accept different input.
/// </summary>
public sealed class IssueDebitNoteValidator : AbstractValidator<IssueDebitNoteCommand>
{
    public IssueDebitNoteValidator()
    {
        RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
        RuleFor(x => x.Lines).NotEmpty();
        RuleForEach(x => x.Lines).ChildRules(l =>
        {
            l.RuleFor(y => y.Quantity).GreaterThan(0);
            l.RuleFor(y => y.UnitPrice).GreaterThan(0);
            l.RuleFor(y => y.Description).NotEmpty();
        });
    }
}

public sealed class AdjustmentNoteHandlers
    : ICommandHandler<IssueCreditNoteCommand, NoteResultDto>,
      ICommandHandler<IssueDebitNoteCommand, NoteResultDto>
{
    private readonly IApplicationDbContext _db;
    private readonly IDocumentNumberGenerator _numbers;
    private readonly ILedgerPostingService _ledger;
    private readonly ITaxRateResolver _taxes;
    private readonly ITaxCalculator _calculator;
    private readonly IZatcaInvoiceService _zatca;
    private readonly ICurrentUser _user;
    private readonly IClock _clock;

    public AdjustmentNoteHandlers(IApplicationDbContext db, IDocumentNumberGenerator numbers,
        ILedgerPostingService ledger, ITaxRateResolver taxes, ITaxCalculator calculator,
        IZatcaInvoiceService zatca, ICurrentUser user, IClock clock)
    {
        _db = db; _numbers = numbers; _ledger = ledger; _taxes = taxes;
        _calculator = calculator; _zatca = zatca; _user = user; _clock = clock;
    }

    /// <summary>
    /// Returns the rates in the same order as the lines, so rates[i] belongs to lines[i]; both
    /// handlers depend on this index pairing.
    /// </summary>
    private async Task<(Invoice Invoice, List<TaxRate> Rates)> PrepareAsync(int invoiceId,
        IReadOnlyList<NoteLineInput> lines, CancellationToken ct)
    {
        var invoice = await _db.Invoices.FirstOrDefaultAsync(i => i.Id == invoiceId, ct)
            ?? throw new NotFoundException(nameof(Invoice), invoiceId);
        var rates = new List<TaxRate>();
        foreach (var l in lines)
        {
            // A line with a TaxConfigurationId uses that configuration, which must exist and be in
            // effect on today's Riyadh date (the division plays no part then). A line without one
            // gets the default standard rate for that date. There is one lookup per line, so three
            // lines cost three lookups.
            rates.Add(l.TaxConfigurationId is { } id
                ? await _taxes.ResolveAsync(id, businessDivisionId: 0, _clock.TodayInRiyadh, ct)
                : await _taxes.DefaultStandardRateAsync(_clock.TodayInRiyadh, ct));
        }
        return (invoice, rates);
    }

    public async Task<NoteResultDto> HandleAsync(IssueCreditNoteCommand cmd, CancellationToken ct)
    {
        var (invoice, rates) = await PrepareAsync(cmd.InvoiceId, cmd.Lines, ct);
        // The draft number comes from the "CRN-DRF" sequence, and Issue later assigns a "CRN"
        // number, so each credit note consumes one number from each sequence.
        var note = CreditNote.Create(await _numbers.NextAsync("CRN-DRF", ct), invoice,
            _clock.TodayInRiyadh, cmd.Reason);
        // Passing the invoice's PricingMode makes each note line compute its amounts the same way
        // the invoice did.
        for (var i = 0; i < cmd.Lines.Count; i++)
            note.AddLine(cmd.Lines[i].Description, cmd.Lines[i].Quantity, cmd.Lines[i].UnitPrice,
                rates[i], invoice.PricingMode, _calculator);
        note.Issue(await _numbers.NextAsync(DocumentTypes.CreditNote, ct), _user.UserName, _clock.UtcNow);
        // This first save gives the note its Id, which the ledger posting, the audit rows and the
        // ZATCA call all use.
        _db.CreditNotes.Add(note);
        await _db.SaveChangesAsync(ct);

        // The note total goes in the credit column with a debit of zero.
        await _ledger.PostAsync(invoice.CorporateCustomerId, LedgerEntryType.CreditNote,
            nameof(CreditNote), note.Id, note.NoteNumber,
            $"Credit note against {invoice.InvoiceNumber}: {cmd.Reason}",
            debit: 0m, credit: note.TotalAmount, note.NoteDate, ct);

        // The audit rows are only queued by AddAudit; the next SaveChangesAsync writes them.
        AddAudit(nameof(CreditNote), note.Id, note.NoteNumber, invoice.PricingMode, note.Lines);
        await _db.SaveChangesAsync(ct);

        // The status returned by ZATCA is stored on the note and persisted by its own save.
        note.ZatcaStatus = await _zatca.ProcessAsync(ZatcaDocumentType.CreditNote, note.Id, ct);
        await _db.SaveChangesAsync(ct);
        return new NoteResultDto(note.Id, note.NoteNumber, invoice.InvoiceNumber,
            note.TaxableAmount, note.VatAmount, note.TotalAmount, note.Status, note.ZatcaStatus);
    }

    public async Task<NoteResultDto> HandleAsync(IssueDebitNoteCommand cmd, CancellationToken ct)
    {
        var (invoice, rates) = await PrepareAsync(cmd.InvoiceId, cmd.Lines, ct);
        var note = DebitNote.Create(await _numbers.NextAsync("DBN-DRF", ct), invoice,
            _clock.TodayInRiyadh, cmd.Reason);
        for (var i = 0; i < cmd.Lines.Count; i++)
            note.AddLine(cmd.Lines[i].Description, cmd.Lines[i].Quantity, cmd.Lines[i].UnitPrice,
                rates[i], invoice.PricingMode, _calculator);
        note.Issue(await _numbers.NextAsync(DocumentTypes.DebitNote, ct), _user.UserName, _clock.UtcNow);
        _db.DebitNotes.Add(note);
        await _db.SaveChangesAsync(ct);

        // Mirrors the credit note, with the total in the debit column and a credit of zero.
        await _ledger.PostAsync(invoice.CorporateCustomerId, LedgerEntryType.DebitNote,
            nameof(DebitNote), note.Id, note.NoteNumber,
            $"Debit note against {invoice.InvoiceNumber}: {cmd.Reason}",
            debit: note.TotalAmount, credit: 0m, note.NoteDate, ct);

        AddAudit(nameof(DebitNote), note.Id, note.NoteNumber, invoice.PricingMode, note.Lines);
        await _db.SaveChangesAsync(ct);

        note.ZatcaStatus = await _zatca.ProcessAsync(ZatcaDocumentType.DebitNote, note.Id, ct);
        await _db.SaveChangesAsync(ct);
        return new NoteResultDto(note.Id, note.NoteNumber, invoice.InvoiceNumber,
            note.TaxableAmount, note.VatAmount, note.TotalAmount, note.Status, note.ZatcaStatus);
    }

    /// <summary>
    /// Groups lines by tax category and VAT rate and writes one audit row per group with summed
    /// amounts. For example, three lines where two share a category and rate give two rows: one
    /// with LineCount 2 and one with LineCount 1. All rows share a single CalculatedAt.
    /// </summary>
    private void AddAudit(string type, int id, string number, PricingMode mode,
        IEnumerable<AdjustmentNoteLine> lines)
    {
        foreach (var grp in lines.GroupBy(l => new { l.TaxCategory, l.VatRate }))
        {
            _db.TaxCalculationAudits.Add(new TaxCalculationAudit
            {
                DocumentType = type, DocumentId = id, DocumentReference = number,
                PricingMode = mode, TaxCategory = grp.Key.TaxCategory, VatRate = grp.Key.VatRate,
                TaxableAmount = grp.Sum(l => l.TaxableAmount), VatAmount = grp.Sum(l => l.VatAmount),
                TotalAmount = grp.Sum(l => l.LineTotal), LineCount = grp.Count(),
                CalculatedAt = _clock.UtcNow,
            });
        }
    }
}
