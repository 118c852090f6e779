/*
 * Serves the consolidated-invoice screens. Reads (list, details, PDF, generate preview) call the
 * invoice queries, customer lookup and tax settings directly. Every state change is sent as a
 * command through the dispatcher and then goes back to the invoice's Details page with a message.
 * The usual order is generate a draft, submit, approve or reject, issue, then cancel, adjust with
 * a note, or e-mail. The controller sends each step without checking the invoice's state, and
 * class-level Billing.View is topped up with a stricter permission on each POST.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Features.Settings;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Infrastructure;
using SaudiOperationsCRM.Web.Models;
using Microsoft.AspNetCore.Mvc;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>
/// Consolidated invoicing: generate a draft, submit → approve / return, issue, cancel (transactions
/// ready to bill again), adjust via debit/credit note, e-mail and print the PDF.
/// </summary>
[HasPermission("Billing.View")]
public sealed class BillingController : AppController
{
    private readonly IDispatcher _dispatcher;
    private readonly IInvoiceQueries _queries;
    private readonly ICustomerService _customers;
    private readonly ISettingsService _settings;
    /// <summary>
    /// Supplies the Riyadh-local date used to default the generation period.
    /// </summary>
    private readonly IClock _clock;

    public BillingController(
        IDispatcher dispatcher, IInvoiceQueries queries, ICustomerService customers, ISettingsService settings, IClock clock)
    {
        _dispatcher = dispatcher;
        _queries = queries;
        _customers = customers;
        _settings = settings;
        _clock = clock;
    }

    public async Task<IActionResult> Index([FromQuery] InvoiceFilter filter, CancellationToken ct)
    {
        // The filter is bound from the query string and handed back to the view with the results,
        // so the form can redisplay the current criteria.
        var invoices = await _queries.ListAsync(filter, ct);
        var customers = await _customers.LookupAsync(false, ct);
        return View(new InvoiceIndexViewModel(invoices, filter, customers));
    }

    public async Task<IActionResult> Details(int id, CancellationToken ct)
    {
        var invoice = await _queries.GetAsync(id, ct);
        var taxes = await _settings.TaxConfigurationsAsync(ct);
        return View(new InvoiceDetailsViewModel(invoice, taxes));
    }

    [HasPermission("Billing.Generate")]
    public async Task<IActionResult> Generate(int? customerId, DateOnly? periodStart, DateOnly? periodEnd, CancellationToken ct)
    {
        // Default period = the previous calendar month.
        var today = _clock.TodayInRiyadh;
        // With no start given, the start is the first of the previous month: if today is 15 March,
        // the first of March minus one month gives 1 February. In January, AddMonths rolls back to
        // 1 December of the prior year.
        var start = periodStart ?? new DateOnly(today.Year, today.Month, 1).AddMonths(-1);
        // The end is always one month after the start, minus a day. From 1 February that is the
        // last day of February. If a caller gives a mid-month start such as the 10th, the default
        // end is the 9th of the next month.
        var end = periodEnd ?? start.AddMonths(1).AddDays(-1);

        InvoiceDetailDto? preview = null;
        string? previewError = null;
        // A preview is built only once a customer is chosen; without one the page shows just the
        // form.
        if (customerId is { } id)
        {
            // Exceptions that ExceptionMapping marks as expected become an inline message on the
            // page. Any other exception still propagates.
            try { preview = await _dispatcher.SendAsync(new PreviewConsolidatedInvoiceQuery(id, start, end), ct); }
            catch (Exception ex) when (ExceptionMapping.IsExpected(ex)) { previewError = ex.Message; }
        }

        var customers = await _customers.LookupAsync(true, ct);
        // Both resolved dates go to the view, so the form posts concrete dates even when the
        // defaults were used.
        return View(new GenerateInvoiceViewModel(customers, customerId, start, end, preview, previewError));
    }

    [HttpPost]
    [HasPermission("Billing.Generate")]
    public async Task<IActionResult> Generate(int customerId, DateOnly periodStart, DateOnly periodEnd, string? notes, CancellationToken ct)
    {
        // The POST generates from the posted customer and dates, not from the preview shown
        // earlier, so the draft is computed afresh.
        var invoice = await _dispatcher.SendAsync(new GenerateConsolidatedInvoiceCommand(customerId, periodStart, periodEnd, Notes: notes), ct);
        // The new draft is identified by Summary.Id for the redirect and named by its
        // Summary.Reference in the message.
        return Done($"Draft consolidated invoice {invoice.Summary.Reference} generated.", nameof(Details), new { id = invoice.Summary.Id });
    }

    [HttpPost]
    [HasPermission("Billing.Generate")]
    public async Task<IActionResult> GenerateMonthly(int year, int month, CancellationToken ct)
    {
        var results = await _dispatcher.SendAsync(new GenerateMonthlyInvoicesCommand(year, month), ct);
        // Results with a null Error count as generated and the rest as skipped. For example, 10
        // results with 3 errors read "7 draft invoice(s) generated, 3 skipped". The message uses
        // the Success key even when every result was skipped.
        TempData["Success"] = $"Monthly run: {results.Count(r => r.Error is null)} draft invoice(s) generated, {results.Count(r => r.Error is not null)} skipped.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [HasPermission("Billing.Generate")]
    public async Task<IActionResult> Submit(int id, CancellationToken ct)
    {
        await _dispatcher.SendAsync(new SubmitInvoiceCommand(id), ct);
        return Done("Submitted for approval.", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Billing.Approve")]
    public async Task<IActionResult> Approve(int id, CancellationToken ct)
    {
        // Approve and Reject share the Billing.Approve permission.
        await _dispatcher.SendAsync(new ApproveInvoiceCommand(id), ct);
        return Done("Invoice approved.", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Billing.Approve")]
    public async Task<IActionResult> Reject(int id, string reason, CancellationToken ct)
    {
        await _dispatcher.SendAsync(new RejectInvoiceCommand(id, reason), ct);
        return Done("Invoice returned to draft.", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Billing.Issue")]
    public async Task<IActionResult> Issue(int id, CancellationToken ct)
    {
        // The success message names the InvoiceNumber returned by the issue command, where a draft
        // was named by its Reference.
        var invoice = await _dispatcher.SendAsync(new IssueInvoiceCommand(id), ct);
        return Done($"Invoice {invoice.InvoiceNumber} issued.", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Billing.Approve")]
    public async Task<IActionResult> Cancel(int id, string reason, CancellationToken ct)
    {
        // Cancelling requires Billing.Approve rather than Billing.Issue.
        await _dispatcher.SendAsync(new CancelInvoiceCommand(id, reason), ct);
        return Done("Invoice cancelled; its transactions are ready to bill again.", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Billing.Issue")]
    public async Task<IActionResult> Email(int id, string? to, CancellationToken ct)
    {
        var ok = await _dispatcher.SendAsync(new SendInvoiceEmailCommand(id, to), ct);
        // A false result is stored under the Error key instead of Success. Either way the user
        // returns to Details.
        TempData[ok ? "Success" : "Error"] = ok
            ? "Invoice e-mailed."
            : "E-mail not sent: SMTP is not configured or delivery failed (see notification log).";
        return RedirectToAction(nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Payments.Adjustments")]
    public async Task<IActionResult> CreditNote(int id, string reason, string description, decimal amount, int? taxConfigurationId, CancellationToken ct)
    {
        // The form yields a single note line with quantity fixed at 1, so the posted amount is the
        // unit price (amount 500 gives 1 × 500). The tax configuration is optional.
        var note = await _dispatcher.SendAsync(new IssueCreditNoteCommand(id, reason,
            new[] { new NoteLineInput(description, 1m, amount, taxConfigurationId) }), ct);
        // The message shows the TotalAmount returned for the note, formatted by Ui.Sar.
        return Done($"Credit note {note.Number} issued ({Ui.Sar(note.TotalAmount)}).", nameof(Details), new { id });
    }

    [HttpPost]
    [HasPermission("Payments.Adjustments")]
    public async Task<IActionResult> DebitNote(int id, string reason, string description, decimal amount, int? taxConfigurationId, CancellationToken ct)
    {
        // Same single-line shape and same Payments.Adjustments permission as the credit note.
        var note = await _dispatcher.SendAsync(new IssueDebitNoteCommand(id, reason,
            new[] { new NoteLineInput(description, 1m, amount, taxConfigurationId) }), ct);
        return Done($"Debit note {note.Number} issued ({Ui.Sar(note.TotalAmount)}).", nameof(Details), new { id });
    }

    public async Task<IActionResult> Pdf(int id, CancellationToken ct)
    {
        // Only the class-level Billing.View is needed. The bytes and download name both come from
        // the invoice query.
        var (bytes, fileName) = await _queries.GetPdfAsync(id, ct);
        return File(bytes, "application/pdf", fileName);
    }
}
