/*
 * Read-only list rows for submitted fiscal documents and activity log entries.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Zatca;

/// <summary>
/// Links the source DocumentType and DocumentId to its submission state.
/// </summary>
public sealed record ZatcaDocumentDto(
    int Id,
    ZatcaDocumentType DocumentType,
    int DocumentId,
    string DocumentNumber,
    Guid Uuid,
    ZatcaInvoiceType InvoiceType,
    long Icv,
    string PreviousInvoiceHash,
    string InvoiceHash,
    bool IsSigned,
    ZatcaStatus Status,
    string? LastError,
    DateTime CreatedAt,
    int Submissions);

/// <summary>
/// Nullable DocumentNumber lets an entry stand without a document.
/// </summary>
public sealed record ZatcaLogDto(
    DateTime OccurredAt,
    string Action,
    string Message,
    bool IsError,
    string? DocumentNumber);
