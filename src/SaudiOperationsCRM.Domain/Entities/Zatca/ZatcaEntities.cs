/*
 * Stores the e-invoicing trail: one record per source document, its submissions, an optional
 * response per submission, the certificates used, and an audit log. Each submission points back to
 * its invoice by ZatcaInvoiceId and optionally to a certificate, and each response points back to
 * its submission.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Zatca;

public class ZatcaInvoice : AuditableEntity
{
    public ZatcaDocumentType DocumentType { get; set; }
    /// <summary>
    /// DocumentType and DocumentId together locate the source document this record covers.
    /// </summary>
    public int DocumentId { get; set; }
    public string DocumentNumber { get; set; } = string.Empty;
    public Guid Uuid { get; set; }
    public ZatcaInvoiceType InvoiceType { get; set; }
    public long InvoiceCounterValue { get; set; }
    public string? InvoiceHash { get; set; }
    /// <summary>
    /// Defaults to empty, whereas InvoiceHash defaults to null.
    /// </summary>
    public string PreviousInvoiceHash { get; set; } = string.Empty;
    public string? XmlContent { get; set; }
    public bool IsSigned { get; set; }
    public string? QrCodeBase64 { get; set; }
    public ZatcaStatus Status { get; set; }
    public string? LastError { get; set; }
    public DateTime? IssueDateTime { get; set; }
    public string CurrencyCode { get; set; } = "SAR";
    public string? AccountingSellerName { get; set; }
    public string? ValidationWarnings { get; set; }
    public string? ValidationErrors { get; set; }

    /// <summary>
    /// Starts as an empty list, so submissions can be added without a null check.
    /// </summary>
    public List<ZatcaSubmission> Submissions { get; set; } = new();
}

public class ZatcaSubmission : AuditableEntity
{
    public int ZatcaInvoiceId { get; set; }
    /// <summary>
    /// Nullable, so a submission may have no certificate attached.
    /// </summary>
    public int? ZatcaCertificateId { get; set; }
    public ZatcaSubmissionKind Kind { get; set; }
    public ZatcaEnvironment Environment { get; set; }
    public DateTime SubmittedAt { get; set; }
    public string? RequestHash { get; set; }
    public int? HttpStatusCode { get; set; }
    public ZatcaStatus ResultStatus { get; set; }
    public string? RequestJson { get; set; }
    public string? ResponseJson { get; set; }
    public string? ValidationResult { get; set; }
    public string? ErrorsJson { get; set; }
    public string? WarningsJson { get; set; }

    /// <summary>
    /// Null when no response is attached to this submission.
    /// </summary>
    public ZatcaResponse? Response { get; set; }
}

public class ZatcaResponse : AuditableEntity
{
    public int ZatcaSubmissionId { get; set; }
    public DateTime ReceivedAt { get; set; }
    public string? ValidationStatus { get; set; }
    public string? WarningsJson { get; set; }
    public string? ErrorsJson { get; set; }
    public string? ClearedXml { get; set; }
    public string? RawResponse { get; set; }
}

public class ZatcaCertificate : MasterEntity
{
    public ZatcaEnvironment Environment { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? SerialNumber { get; set; }
    public string? EgsSerialNumber { get; set; }
    /// <summary>
    /// Defaults to the text ComplianceCSID when not set.
    /// </summary>
    public string CertificateType { get; set; } = "ComplianceCSID";
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public CertificateStatus Status { get; set; }
    public string? EncryptedSecret { get; set; }
}

public class ZatcaAuditLog : AuditableEntity
{
    /// <summary>
    /// Nullable, so entries can be logged without a linked invoice.
    /// </summary>
    public int? ZatcaInvoiceId { get; set; }
    public string Action { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public bool IsError { get; set; }
    public DateTime OccurredAt { get; set; }
}
