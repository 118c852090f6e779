/*
 * Packs the e-invoicing mode, its enabled flag, invoice counts per status, and the document, log
 * and certificate lists into one immutable record.
 */
namespace SaudiOperationsCRM.Application.Features.Zatca;

public sealed record ZatcaOverviewDto(
    string Mode,
    bool Enabled,
    int NotSubmitted,
    int Cleared,
    int Reported,
    int Rejected,
    IReadOnlyList<ZatcaDocumentDto> Documents,
    IReadOnlyList<ZatcaLogDto> Logs,
    IReadOnlyList<ZatcaCertificateDto> Certificates);
