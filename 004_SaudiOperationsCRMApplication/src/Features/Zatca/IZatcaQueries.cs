/*
 * ZATCA supervision reads. One overview call returns the mode, the enabled flag, counts per
 * outcome, recent invoices and certificates. A second call returns the XML of one invoice,
 * addressed by its ZatcaInvoice id.
 */
namespace SaudiOperationsCRM.Application.Features.Zatca;

/// <summary>Supervision read-side: ZATCA e-invoicing registers and compliance indicators.</summary>
public sealed record ZatcaInvoiceSummaryDto(
    int Id,
    string InvoiceNumber,
    string InvoiceType,
    string Status,
    decimal TotalAmount,
    decimal TaxAmount,
    bool PdfGenerated,
    int SubmissionCount,
    DateTime? LastSubmittedAt);

/// <summary>
/// Expired is carried as its own flag beside ValidUntil; this record does not compute it.
/// </summary>
public sealed record ZatcaCertificateSummaryDto(
    int Id,
    string Type,
    string Environment,
    DateOnly ValidFrom,
    DateOnly ValidUntil,
    bool Expired,
    bool Active);

public sealed record ZatcaOverviewDto(
    string Mode,
    bool Enabled,
    int CleanCompliant,
    int Reported,
    int Rejected,
    int Pending,
    IReadOnlyList<ZatcaInvoiceSummaryDto> Recent,
    IReadOnlyList<ZatcaCertificateSummaryDto> Certificates);

public interface IZatcaQueries
{
    Task<ZatcaOverviewDto> OverviewAsync(CancellationToken ct = default);
    Task<string> GetXmlAsync(int zatcaInvoiceId, CancellationToken ct = default);
}
