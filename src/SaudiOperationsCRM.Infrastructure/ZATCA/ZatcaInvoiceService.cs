/*
 * Decides whether a tax document may be issued. For a document, with its ZatcaInvoice row created
 * on first use, it turns the invoice, credit note or debit note data into a tax-authority model,
 * has it rendered to XML, validates and signs it, and then sends it for clearance or reporting
 * depending on the invoice type; with the integration disabled it stops after signing with the
 * status NotSubmitted. ProcessAsync drives this: it loads or adds the tracked row, fills it from
 * BuildModelAsync, and ends through Finish, whose single save persists the record changes, the
 * submission row and the audit entries queued by Log together. Documents are chained by an
 * increasing counter and the hash of the highest-counter record.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Zatca;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

public sealed class ZatcaInvoiceService : IZatcaInvoiceService
{
    private readonly IApplicationDbContext _db;
    private readonly IOptions<ZatcaOptions> _options;
    private readonly IZatcaXmlGenerator _xmlGenerator;
    private readonly IZatcaValidationService _validator;
    private readonly IZatcaSignatureService _signer;
    private readonly IZatcaClearanceService _clearance;
    private readonly IZatcaReportingService _reporting;
    private readonly IClock _clock;
    private readonly ILogger<ZatcaInvoiceService> _logger;

    public ZatcaInvoiceService(
        IApplicationDbContext db, IOptions<ZatcaOptions> options,
        IZatcaXmlGenerator xmlGenerator, IZatcaValidationService validator,
        IZatcaSignatureService signer, IZatcaClearanceService clearance,
        IZatcaReportingService reporting, IClock clock, ILogger<ZatcaInvoiceService> logger)
    {
        _db = db; _options = options; _xmlGenerator = xmlGenerator; _validator = validator;
        _signer = signer; _clearance = clearance; _reporting = reporting; _clock = clock; _logger = logger;
    }
    /// <summary>
    /// Shorthand for the bound options; Mode and IsEnabled are re-evaluated from it on every
    /// access.
    /// </summary>
    private ZatcaOptions O => _options.Value;
    public string Mode => O.Mode.ToString();
    /// <summary>
    /// Any mode other than Disabled counts as enabled.
    /// </summary>
    public bool IsEnabled => O.Mode != ZatcaIntegrationMode.Disabled;

    /// <summary>
    /// Returns an allow flag with a user-facing reason and writes nothing. When enabled, the only
    /// blocker is a missing signing certificate; standard tax invoices are described as cleared and
    /// every other type as reported.
    /// </summary>
    public ZatcaIssuanceDecision CanIssue(ZatcaInvoiceType invoiceType)
    {
        if (IsEnabled)
        {
            if (!_signer.IsConfigured)
                return new ZatcaIssuanceDecision(false, $"ZATCA mode is {Mode} but no signing certificate (CSID) is configured. Complete ZATCA onboarding first.");
            return new ZatcaIssuanceDecision(true, $"Invoice will be {(invoiceType == ZatcaInvoiceType.Standard ? "cleared" : "reported")} via ZATCA ({Mode}).");
        }

        // When disabled, only standard tax invoices can be blocked, and only if the options
        // require clearance and neither the static demo override nor the admin setting permits it;
        // short-circuiting leaves the settings query for last.
        if (invoiceType == ZatcaInvoiceType.Standard
            && O.RequireClearanceForStandardInvoices
            && !ZatcaSettings.IsDemoOverrideActive
            && !AdminAllowsIssuanceWithoutClearance())
            return new ZatcaIssuanceDecision(false,
                "Standard (B2B) tax invoices require ZATCA clearance before issuance, but the ZATCA "
                + "integration is disabled. Complete ZATCA onboarding and enable the integration, or "
                + "an administrator can set Settings → Zatca → AllowIssuanceWithoutClearance to true "
                + "and take responsibility for ZATCA compliance.");
        // Simplified documents, and tax invoices that passed an override, are allowed without any
        // submission.
        return new ZatcaIssuanceDecision(true, "ZATCA integration disabled: the document will be marked 'Not submitted to ZATCA'.");
    }

    private bool AdminAllowsIssuanceWithoutClearance()
    {
        // Synchronous, untracked read. A missing row, a blank value or unparsable text yields
        // false; for example, " True " is trimmed, parses case-insensitively and yields true.
        var raw = _db.ApplicationSettings.AsNoTracking().Where(s => s.Key == ZatcaSettings.AllowIssuanceWithoutClearanceKey)
            .Select(s => s.Value).FirstOrDefault();
        return bool.TryParse(raw?.Trim(), out var v) && v;
    }

    /// <summary>
    /// Adds the document's ZatcaInvoice row when it has none yet, and returns the status after this
    /// attempt.
    /// </summary>
    public async Task<ZatcaStatus> ProcessAsync(ZatcaDocumentType documentType, int documentId, CancellationToken cancellationToken = default)
    {
        var record = await _db.ZatcaInvoices.FirstOrDefaultAsync(z => z.DocumentType == documentType && z.DocumentId == documentId, cancellationToken);

        // The tracked record is passed in so BuildModelAsync reuses its counter and previous hash,
        // which keeps a retried document at the same chain position.
        var model = await BuildModelAsync(documentType, documentId, record, cancellationToken);
        if (record is null) _db.ZatcaInvoices.Add(record = new ZatcaInvoice { DocumentType = documentType, DocumentId = documentId });
        record.InvoiceType = model.InvoiceType;
        record.DocumentNumber = model.DocumentNumber;
        record.Uuid = model.Uuid;
        record.IssueDateTime = model.IssueDateTimeUtc;
        record.InvoiceCounterValue = model.InvoiceCounterValue;
        record.CurrencyCode = model.CurrencyCode;
        record.AccountingSellerName = model.Seller.NameEn;
        // With no stored previous hash, takes the hash of the highest-counter record and falls
        // back to the fixed Base64 constant when no row or no hash is found.
        if (string.IsNullOrWhiteSpace(record.PreviousInvoiceHash))
            record.PreviousInvoiceHash = await _db.ZatcaInvoices.OrderByDescending(z => z.InvoiceCounterValue)
                .Select(z => z.InvoiceHash).FirstOrDefaultAsync(cancellationToken)
                ?? ZatcaOptions.InitialPreviousInvoiceHash;

        // Non-tax-invoice models, and tax invoices whose row held a blank hash, are rebuilt so that
        // validation, XML and signing use the previous hash just stored on the record; other tax
        // invoices keep the value from BuildModelAsync.
        if (model.InvoiceType != ZatcaInvoiceType.Standard || string.IsNullOrWhiteSpace(model.PreviousInvoiceHash))
            model = model with { PreviousInvoiceHash = record.PreviousInvoiceHash };
        // The XML is generated first because validation checks it together with the model.
        var unsigned = _xmlGenerator.Generate(model);
        // Warnings and errors are copied to the record whether or not validation passes, replacing
        // those of an earlier attempt.
        var validation = _validator.Validate(model, unsigned);
        record.ValidationWarnings = System.Text.Json.JsonSerializer.Serialize(validation.Warnings);
        record.ValidationErrors = System.Text.Json.JsonSerializer.Serialize(validation.Errors);
        // Failed validation stops before signing, marks the record Rejected and saves it with an
        // error audit entry.
        if (!validation.IsValid)
        {
            record.Status = ZatcaStatus.Rejected;
            record.LastError = record.ValidationErrors;
            Log(record, "Validation", record.ValidationErrors, true);
            return await Finish(record, cancellationToken);
        }

        // The signed hash stored below is what the next document picks up as its previous hash
        // through the counter-ordered lookups.
        var signed = _signer.Sign(model, unsigned);
        record.XmlContent = signed.SignedXml;
        record.InvoiceHash = signed.InvoiceHash;
        record.QrCodeBase64 = signed.QrCodeBase64;
        record.IsSigned = signed.IsCryptographicallySigned;

        // With the integration disabled the document keeps its XML, hash and QR and is not sent.
        if (!IsEnabled)
        {
            record.Status = ZatcaStatus.NotSubmitted;
            Log(record, "NotSubmitted", $"ZATCA integration mode is {Mode}; the document was not submitted.", false);
            return await Finish(record, cancellationToken);
        }

        // Standard tax invoices and their notes are cleared; simplified ones are reported, as CanIssue says.
        var kind = model.InvoiceType == ZatcaInvoiceType.Standard ? ZatcaSubmissionKind.Clearance : ZatcaSubmissionKind.Reporting;
        // Re-reads the row untracked, so the status tested is the one in the database rather than
        // the unsaved changes made above.
        var existing = await _db.ZatcaInvoices.AsNoTracking().Include(z => z.Submissions).FirstOrDefaultAsync(z => z.DocumentType == documentType && z.DocumentId == documentId, cancellationToken);
        // A missing row or a NotSubmitted or Rejected status triggers a submission, so rejected
        // documents are resubmitted; a row in any other status skips to the final return.
        if (existing is null || existing.Status is ZatcaStatus.NotSubmitted or ZatcaStatus.Rejected)
        {
            var submission = kind == ZatcaSubmissionKind.Clearance
                ? await _clearance.ClearAsync(model, signed, cancellationToken)
                : await _reporting.ReportAsync(model, signed, cancellationToken);

            // A submission without errors, whether clearance or reporting, is recorded as Cleared;
            // on failure the raw response becomes the last error.
            var succeeded = submission.Errors.Count == 0;
            record.Status = succeeded ? ZatcaStatus.Cleared : ZatcaStatus.Rejected;
            if (!succeeded) record.LastError = submission.RawResponse;
            // The request column holds the unsigned XML, and errors and warnings are serialized to
            // JSON only when present, leaving null for empty arrays.
            record.Submissions.Add(new ZatcaSubmission
            {
                Kind = kind,
                ResultStatus = submission.Status,
                RequestJson = unsigned,
                ResponseJson = submission.RawResponse,
                HttpStatusCode = submission.HttpStatusCode,
                ValidationResult = submission.Status.ToString(),
                ErrorsJson = submission.Errors.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(submission.Errors),
                WarningsJson = submission.Warnings.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(submission.Warnings),
                SubmittedAt = _clock.UtcNow
            });
            // The audit message is the returned status on success, or the raw response flagged as
            // an error on failure.
            Log(record, kind.ToString(), succeeded ? submission.Status.ToString() : submission.RawResponse ?? string.Empty, !succeeded);
            return await Finish(record, cancellationToken);
        }

        // Already processed: returns the current status without calling Finish, so the field
        // assignments above are not saved here.
        return record.Status;
    }

    /// <summary>
    /// Single save point for every pending change on the context, including audit rows queued by
    /// Log.
    /// </summary>
    private async Task<ZatcaStatus> Finish(ZatcaInvoice record, CancellationToken ct)
    {
        await _db.SaveChangesAsync(ct);
        return record.Status;
    }

    /// <summary>
    /// Only queues the audit row; it is written when Finish saves. A record without a key yet gets
    /// a null invoice id.
    /// </summary>
    private void Log(ZatcaInvoice record, string action, string message, bool isError)
    {
        _db.ZatcaAuditLogs.Add(new ZatcaAuditLog { ZatcaInvoiceId = record.Id != 0 ? record.Id : null, Action = action, Message = message, IsError = isError, OccurredAt = _clock.UtcNow });
    }

    /// <summary>
    /// With a null existing record, the counter is the highest stored counter plus one: a maximum
    /// of 41 gives 42, and an empty table gives 1.
    /// </summary>
    private async Task<ZatcaDocumentModel> BuildModelAsync(ZatcaDocumentType type, int id, ZatcaInvoice? existing, CancellationToken ct)
    {
        // Throws when no company is marked default; with several, whichever row comes first is
        // used.
        var company = await _db.Companies.AsNoTracking().FirstAsync(c => c.IsDefault, ct);
        var seller = new ZatcaParty(company.NameEn, company.NameAr, company.VatNumber, company.CrNumber,
            company.BuildingNumber, company.Street, company.District, company.City, company.PostalCode, company.CountryCode, company.AdditionalNumber);
        var counter = existing?.InvoiceCounterValue ?? ((await _db.ZatcaInvoices.MaxAsync(z => (long?)z.InvoiceCounterValue, ct)) ?? 0) + 1;
        var previousHash = existing?.PreviousInvoiceHash ?? ((await _db.ZatcaInvoices.OrderByDescending(z => z.InvoiceCounterValue).Select(z => z.InvoiceHash).FirstOrDefaultAsync(ct)) ?? ZatcaOptions.InitialPreviousInvoiceHash);

        if (type == ZatcaDocumentType.Invoice)
        {
            var invoice = await _db.Invoices.AsNoTracking().Include(i => i.Lines).Include(i => i.TaxBreakdowns).FirstAsync(i => i.Id == id, ct);
            var buyer = await BuyerAsync(invoice, ct);
            var lines = invoice.Lines.Where(l => l.IsActive).OrderBy(l => l.LineNumber).Select((l, i) => new ZatcaLine(i + 1, l.Description, l.Quantity, l.UnitPrice, l.DiscountAmount, l.TaxableAmount, l.TaxCategory, l.VatRate, l.VatAmount, l.LineTotal, l.ExemptionReasonCode, l.ExemptionReason)).ToList();
            // Taxable amount fills both the line-extension and tax-exclusive totals, and the grand
            // total fills both the tax-inclusive and payable totals; an unissued invoice takes the
            // current time.
            return new ZatcaDocumentModel(type, invoice.ZatcaInvoiceType, invoice.InvoiceNumber, invoice.Uuid, invoice.IssuedAt ?? _clock.UtcNow, counter, previousHash, seller, buyer, invoice.CurrencyCode, lines, invoice.TaxBreakdowns.Select(b => new ZatcaTaxSubtotal(b.TaxCategory, b.VatRate, b.TaxableAmount, b.VatAmount, b.ExemptionReasonCode, b.ExemptionReason)).ToList(), invoice.TaxableAmount, invoice.DiscountAmount, invoice.TaxableAmount, invoice.VatAmount, invoice.GrandTotal, invoice.GrandTotal, null, null, invoice.PeriodEnd);
        }

        // Only the note matching the type is loaded; the debit! accesses below assume a debit note
        // was loaded whenever no credit note was.
        var note = type == ZatcaDocumentType.CreditNote ? await _db.CreditNotes.AsNoTracking().Include(n => n.Lines).FirstAsync(n => n.Id == id, ct) : null;
        var debit = type == ZatcaDocumentType.DebitNote ? await _db.DebitNotes.AsNoTracking().Include(n => n.Lines).FirstAsync(n => n.Id == id, ct) : null;
        var invoiceId = note?.InvoiceId ?? debit!.InvoiceId;
        var source = await _db.Invoices.AsNoTracking().FirstAsync(i => i.Id == invoiceId, ct);
        // Adjustment lines keep their own numbers and carry no discount or exemption data.
        var adjustmentLines = (note?.Lines.Cast<AdjustmentNoteLine>() ?? debit!.Lines).OrderBy(l => l.LineNumber)
            .Select(l => new ZatcaLine(l.LineNumber, l.Description, l.Quantity, l.UnitPrice, 0, l.TaxableAmount, l.TaxCategory, l.VatRate, l.VatAmount, l.LineTotal, null, null)).ToList();
        // Subtotals are derived by grouping on category and rate: two standard 15% lines with
        // taxable 100 and 50 and VAT 15 and 7.5 give one subtotal of 150 taxable and 22.5 VAT.
        var subtotals = adjustmentLines.GroupBy(l => new { l.TaxCategory, l.VatRate }).Select(g => new ZatcaTaxSubtotal(g.Key.TaxCategory, g.Key.VatRate, g.Sum(l => l.TaxableAmount), g.Sum(l => l.VatAmount), null, null)).ToList();
        var number = note is not null ? note.NoteNumber : debit!.NoteNumber;
        var noteUuid = note?.Uuid ?? debit!.Uuid;
        var issuedAt = (note is not null ? note.IssuedAt : debit!.IssuedAt) ?? _clock.UtcNow;
        var taxable = note?.TaxableAmount ?? debit!.TaxableAmount;
        var tax = note?.VatAmount ?? debit!.VatAmount;
        var total = note?.TotalAmount ?? debit!.TotalAmount;
        var reason = note is not null ? note.Reason : debit!.Reason;
        // Notes take the invoice type, currency and buyer from their source invoice, use a zero
        // allowance total, and pass the source invoice number and their reason where the invoice
        // path passes nulls.
        return new ZatcaDocumentModel(type, source.ZatcaInvoiceType, number, noteUuid, issuedAt, counter, previousHash, seller,
            await BuyerAsync(source, ct), source.CurrencyCode, adjustmentLines, subtotals, taxable, 0, taxable, tax, total, total, source.InvoiceNumber, reason, null);
    }

    /// <summary>
    /// Names and registration numbers come from the invoice itself; only the address is looked up,
    /// preferring a billing address and then a default one, with an empty CustomerAddress supplying
    /// default field values when none exists.
    /// </summary>
    private async Task<ZatcaParty> BuyerAsync(Domain.Entities.Billing.Invoice invoice, CancellationToken ct)
    {
        var address = await _db.CustomerAddresses.AsNoTracking().Where(a => a.CorporateCustomerId == invoice.CorporateCustomerId)
            .OrderByDescending(a => a.Type == AddressType.Billing).ThenByDescending(a => a.IsDefault).FirstOrDefaultAsync(ct) ?? new CustomerAddress();
        return new ZatcaParty(invoice.CustomerNameEn, invoice.CustomerNameAr, invoice.CustomerVatNumber, invoice.CustomerCrNumber,
            address.BuildingNumber, address.Street, address.District, address.City, address.PostalCode, address.CountryCode, address.AdditionalNumber);
    }
}
