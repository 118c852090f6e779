/*
 * Enumerations of ZATCA e-invoicing: document and invoice types, submission status and kind,
 * environments and certificate status.
 */
namespace SaudiOperationsCRM.Domain.Enums;

public enum ZatcaDocumentType { Invoice, CreditNote, DebitNote }

/// <summary>Standard (B2B, cleared) or simplified (B2C, reported).</summary>
public enum ZatcaInvoiceType { Standard, Simplified }

public enum ZatcaStatus { NotSubmitted, SignedReady, Submitted, PendingRetry, Cleared, Rejected }

public enum ZatcaSubmissionKind { Clearance, Reporting }

public enum ZatcaEnvironment { Sandbox, Simulation, Production }

public enum CertificateStatus { Pending, Active, Revoked }
