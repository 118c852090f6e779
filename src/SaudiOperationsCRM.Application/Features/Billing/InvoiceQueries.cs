/*
 * Serves read-only invoice data: a filtered, searched and paged list of summaries, one invoice's
 * detail with its payments and stored QR code, and that detail rendered to PDF bytes. Every query
 * uses AsNoTracking, so nothing loaded here is saved back. GetPdfAsync builds on GetAsync, so both
 * throw the same not-found error for an unknown id.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed class InvoiceQueries : IInvoiceQueries
{
    private readonly IApplicationDbContext _db;
    private readonly IPdfDocumentService _pdf;

    public InvoiceQueries(IApplicationDbContext db, IPdfDocumentService pdf)
    {
        _db = db;
        _pdf = pdf;
    }

    public Task<PagedResult<InvoiceSummaryDto>> ListAsync(InvoiceFilter f, CancellationToken ct = default)
    {
        var q = _db.Invoices.AsNoTracking();
        if (f.CustomerId.HasValue) q = q.Where(i => i.CorporateCustomerId == f.CustomerId);
        if (f.Status.HasValue) q = q.Where(i => i.Status == f.Status);
        // From and To test whether the billing period overlaps the range, not whether it lies
        // inside it. With only From set, an invoice whose period ends on the From day still
        // matches.
        if (f.From.HasValue) q = q.Where(i => i.PeriodEnd >= f.From);
        if (f.To.HasValue) q = q.Where(i => i.PeriodStart <= f.To);
        if (!string.IsNullOrWhiteSpace(f.Search))
            q = q.Where(i => i.CustomerNameEn.Contains(f.Search!) || i.CustomerNameAr.Contains(f.Search!)
                             || (i.InvoiceNumber != null && i.InvoiceNumber.Contains(f.Search!)) || i.DraftReference.Contains(f.Search!));

        // Ordering by Id descending before paging keeps page boundaries stable. Reference falls
        // back to DraftReference while InvoiceNumber is null.
        return q.OrderByDescending(i => i.Id)
            .Select(i => new InvoiceSummaryDto(i.Id, i.InvoiceNumber ?? i.DraftReference, i.InvoiceNumber, i.Uuid,
                i.CorporateCustomerId, i.CustomerNameEn, i.CustomerNameAr, i.PeriodStart, i.PeriodEnd, i.InvoiceDate,
                i.DueDate, i.Status, i.TaxableAmount, i.VatAmount, i.GrandTotal, i.AmountPaid, i.BalanceDue,
                i.ZatcaStatus, i.IsDemoData))
            .ToPagedAsync(f, ct);
    }

    public async Task<InvoiceDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        // Lines, tax breakdowns and company come back in one query. An unknown id throws
        // NotFoundException instead of returning null.
        var invoice = await _db.Invoices.AsNoTracking()
                          .Include(i => i.Lines)
                          .Include(i => i.TaxBreakdowns)
                          .Include(i => i.Company)
                          .FirstOrDefaultAsync(i => i.Id == id, ct)
                      ?? throw new NotFoundException(nameof(Domain.Entities.Billing.Invoice), id);

        // Each row holds this invoice's share of a payment (p.Amount), with the receipt details
        // read through the Payment navigation.
        var payments = await _db.InvoicePayments.AsNoTracking()
            .Where(p => p.InvoiceId == id)
            .Select(p => new InvoicePaymentDto(p.Payment.ReceiptNumber, p.Payment.PaymentDate, p.Payment.Method,
                p.Amount, p.Payment.Reference))
            .ToListAsync(ct);

        // Null when no tax-invoice QR record is stored for this id.
        var qr = await _db.ZatcaInvoices.AsNoTracking()
            .Where(z => z.DocumentType == ZatcaDocumentType.Invoice && z.DocumentId == id)
            .Select(z => z.QrCodeBase64)
            .FirstOrDefaultAsync(ct);

        return BillingMappings.ToDetail(invoice, invoice.Company, payments, qr);
    }

    public async Task<(byte[] Content, string FileName)> GetPdfAsync(int id, CancellationToken ct = default)
    {
        var detail = await GetAsync(id, ct);
        return (_pdf.Invoice(detail), detail.Summary.Reference + ".pdf");
    }
}
