/*
 * Serves the receivables screens: a paged payment list, a record form preloaded with a customer's
 * open invoices, and the record POST that lands on the new receipt. It also serves receipt and
 * statement PDFs, the aging view and manual ledger adjustments. Reads go to the payment and
 * invoice queries, and writes go through the dispatcher. Receipts and statements are rendered to
 * PDF here from query results by the PDF service. A payment either allocates its whole amount to
 * one chosen invoice or, with no invoice, may be held on account.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Models;
using Microsoft.AspNetCore.Mvc;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>
/// Receivables: record payments (allocated to one invoice or held on account), receipts,
/// statements and aging. Corrections are ledger adjustments.
/// </summary>
[HasPermission("Payments.View")]
public sealed class PaymentsController : AppController
{
    private readonly IDispatcher _dispatcher;
    private readonly IPaymentQueries _queries;
    private readonly IInvoiceQueries _invoiceQueries;
    private readonly ICustomerService _customers;
    private readonly IPdfDocumentService _pdf;
    private readonly IClock _clock;

    public PaymentsController(
        IDispatcher dispatcher, IPaymentQueries queries, IInvoiceQueries invoices, ICustomerService customers,
        IPdfDocumentService pdf, IClock clock)
    {
        _dispatcher = dispatcher;
        _queries = queries;
        _invoiceQueries = invoices;
        _customers = customers;
        _pdf = pdf;
        _clock = clock;
    }

    public async Task<IActionResult> Index(int? customerId, int page = 1, CancellationToken ct = default)
    {
        // Pages are fixed at 25 rows.
        var payments = await _queries.ListAsync(customerId, new PageRequest(page, 25, null), ct);
        var customers = await _customers.LookupAsync(false, ct);
        return View(new PaymentIndexViewModel(payments, customerId, customers));
    }

    [HasPermission("Payments.Record")]
    public async Task<IActionResult> Record(int? customerId, CancellationToken ct)
    {
        // Stays empty when no customer is chosen, so the form offers no invoices.
        IReadOnlyList<InvoiceSummaryDto> open = Array.Empty<InvoiceSummaryDto>();
        if (customerId is { } id)
        {
            // Only one page of up to 100 of the customer's invoices is read, and the open ones are
            // picked from that page.
            var invoices = await _invoiceQueries.ListAsync(new InvoiceFilter(CustomerId: id, PageSize: 100), ct);
            // An invoice is offered when its balance is positive and its status is Issued,
            // PartiallyPaid or Overdue. The earliest due date comes first.
            open = invoices.Items
                .Where(i => i.BalanceDue > 0m && i.Status is InvoiceStatus.Issued or InvoiceStatus.PartiallyPaid or InvoiceStatus.Overdue)
                .OrderBy(i => i.DueDate)
                .ToList();
        }

        var customers = await _customers.LookupAsync(false, ct);
        // The view gets Riyadh-local today as the default payment date.
        return View(new RecordPaymentViewModel(customers, customerId, open, _clock.TodayInRiyadh));
    }

    [HttpPost]
    [HasPermission("Payments.Record")]
    public async Task<IActionResult> Record(
        int customerId, DateOnly paymentDate, PaymentMethod method, decimal amount,
        string? reference, string? bankName, string? notes, int? invoiceId, CancellationToken ct)
    {
        // With an invoice chosen, the full amount is allocated to it. Without one, allocations are
        // null and automatic allocation is off, so the whole amount stays on account.
        IReadOnlyList<AllocationInput>? allocations = invoiceId is { } id ? new[] { new AllocationInput(id, amount) } : null;
        var receipt = await _dispatcher.SendAsync(new RecordPaymentCommand(
            customerId, paymentDate, method, amount, reference, bankName, notes, allocations, AutoAllocate: invoiceId is not null), ct);
        // The redirect uses PaymentId from the command's result to open the receipt page.
        return Done($"Payment recorded. Receipt {receipt.ReceiptNumber}.", nameof(Receipt), new { id = receipt.PaymentId });
    }

    public async Task<IActionResult> Receipt(int id, CancellationToken ct)
    {
        var receipt = await _queries.GetReceiptAsync(id, ct);
        return View(receipt);
    }

    public async Task<IActionResult> ReceiptPdf(int id, CancellationToken ct)
    {
        var receipt = await _queries.GetReceiptAsync(id, ct);
        // The same receipt query feeds the PDF, which is named after the receipt number.
        return File(_pdf.Receipt(receipt), "application/pdf", $"{receipt.ReceiptNumber}.pdf");
    }

    public async Task<IActionResult> StatementPdf(int customerId, DateOnly from, DateOnly to, CancellationToken ct)
    {
        var statement = await _queries.GetStatementAsync(customerId, from, to, ct);
        // The file name carries the customer id and the end date as yyyyMMdd. The start date is
        // not part of it.
        return File(_pdf.Statement(statement), "application/pdf", $"Statement_{customerId}_{to:yyyyMMdd}.pdf");
    }

    public async Task<IActionResult> Aging(CancellationToken ct)
    {
        var rows = await _queries.GetAgingAsync(null, ct);
        return View(rows);
    }

    /// <summary>
    /// Manual ledger adjustment, posted with a reason.
    /// </summary>
    [HttpPost]
    [HasPermission("Payments.Adjustments")]
    public async Task<IActionResult> Adjust(int customerId, bool isCredit, decimal amount, string reason, CancellationToken ct)
    {
        // isCredit sets the direction of the adjustment. Back shows the message and falls back to
        // the payment list.
        await _dispatcher.SendAsync(new PostLedgerAdjustmentCommand(customerId, isCredit, amount, reason), ct);
        return Back("Ledger adjustment posted.", nameof(Index));
    }
}
