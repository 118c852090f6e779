/*
 * Enumerations of invoicing and receivables: invoice and note lifecycles, VAT categories (ZATCA
 * codes), payment methods and states, ledger entry types and billing periods.
 */
namespace SaudiOperationsCRM.Domain.Enums;

public enum InvoiceStatus { Draft, PendingApproval, Approved, Issued, PartiallyPaid, Paid, Overdue, Cancelled }

/// <summary>ZATCA VAT category codes: standard, zero-rated, exempt, out of scope.</summary>
public enum TaxCategoryCode { S, Z, E, O }

public enum PaymentMethod { BankTransfer = 1, Sadad = 2, Cheque = 3, Card = 4, Cash = 5 }

public enum PaymentStatus { Recorded, PartiallyAllocated, Allocated }

public enum LedgerEntryType { CustomerInvoice, Payment, CreditNote, DebitNote, AdjustmentDebit, AdjustmentCredit }

public enum NoteStatus { Draft, Issued }

public enum BillingPeriodStatus { Open, Closed }
