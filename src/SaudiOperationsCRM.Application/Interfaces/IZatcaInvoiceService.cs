/*
 * Entry point for ZATCA processing of one document, identified by a document type and id. Mode and
 * IsEnabled expose the configuration, and CanIssue gives a decision per invoice type before
 * anything is issued.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Interfaces;

public interface IZatcaInvoiceService
{
    string Mode { get; }
    bool IsEnabled { get; }

    ZatcaIssuanceDecision CanIssue(ZatcaInvoiceType invoiceType);

    /// <summary>
    /// Builds, validates, signs and (standard invoices only, in Production) clears/reports
    /// one document. Idempotent and append-only. Never throws — every failure is recorded
    /// as a response and returned as a status.
    /// </summary>
    Task<ZatcaStatus> ProcessAsync(ZatcaDocumentType documentType, int documentId, CancellationToken cancellationToken = default);
}
