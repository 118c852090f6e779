/*
 * Reads e-invoicing compliance data without change tracking. One call builds a dashboard snapshot
 * from four queries, awaited one after another on the same context, which EF Core requires. The
 * other call fetches one document's stored XML.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Zatca;

public sealed class ZatcaQueries : IZatcaQueries
{
    private readonly IApplicationDbContext _db;
    private readonly IZatcaInvoiceService _zatca;

    public ZatcaQueries(IApplicationDbContext db, IZatcaInvoiceService zatca)
    {
        _db = db;
        _zatca = zatca;
    }

    public async Task<ZatcaOverviewDto> OverviewAsync(CancellationToken ct = default)
    {
        // Ordering by descending Id keeps the 100 documents with the largest Ids. The submission
        // count is computed inside the query.
        var docs = await _db.ZatcaInvoices.AsNoTracking()
            .OrderByDescending(z => z.Id)
            .Take(100)
            .Select(z => new ZatcaDocumentDto(
                z.Id, z.DocumentType, z.DocumentId, z.DocumentNumber, z.Uuid, z.InvoiceType,
                z.InvoiceCounterValue, z.PreviousInvoiceHash, z.InvoiceHash, z.IsSigned, z.Status,
                z.LastError, z.CreatedAt, z.Submissions.Count))
            .ToListAsync(ct);

        // A correlated subquery supplies the document number. A log whose ZatcaInvoiceId matches
        // no document gets null instead of being dropped.
        var logs = await _db.ZatcaAuditLogs.AsNoTracking()
            .OrderByDescending(l => l.Id)
            .Take(50)
            .Select(l => new ZatcaLogDto(
                l.OccurredAt, l.Action, l.Message, l.IsError,
                _db.ZatcaInvoices.Where(z => z.Id == l.ZatcaInvoiceId)
                    .Select(z => z.DocumentNumber).FirstOrDefault()))
            .ToListAsync(ct);

        // Every certificate is returned, in no set order and without a limit.
        var certs = await _db.ZatcaCertificates.AsNoTracking()
            .Select(c => new ZatcaCertificateDto(
                c.Id, c.Name, c.Environment, c.CertificateType, c.SerialNumber,
                c.ValidFrom, c.ValidTo, c.Status, c.IsActive))
            .ToListAsync(ct);

        // Only invoices that have a number are counted, and the grouping by status runs in the
        // database.
        var counts = await _db.Invoices.AsNoTracking()
            .Where(i => i.InvoiceNumber != null)
            .GroupBy(i => i.ZatcaStatus)
            .Select(g => new { g.Key, Count = g.Count() })
            .ToListAsync(ct);

        // Adds the counts of the given statuses. A status with no invoices has no group and adds
        // zero. For example, 2 SignedReady and 1 PendingRetry give 3. Signed and retrying invoices
        // are not submitted yet.
        int Sum(params ZatcaStatus[] s) => counts.Where(x => s.Contains(x.Key)).Sum(x => x.Count);

        return new ZatcaOverviewDto(
            _zatca.Mode,
            _zatca.IsEnabled,
            Sum(ZatcaStatus.NotSubmitted, ZatcaStatus.SignedReady, ZatcaStatus.PendingRetry),
            Sum(ZatcaStatus.Cleared),
            Sum(ZatcaStatus.Submitted),
            Sum(ZatcaStatus.Rejected),
            docs, logs, certs);
    }

    /// <summary>
    /// Yields null both when no document has this Id and when its XmlContent is null.
    /// </summary>
    public Task<string?> GetXmlAsync(int zatcaInvoiceId, CancellationToken ct = default) =>
        _db.ZatcaInvoices.AsNoTracking()
            .Where(z => z.Id == zatcaInvoiceId)
            .Select(z => z.XmlContent)
            .FirstOrDefaultAsync(ct);
}
