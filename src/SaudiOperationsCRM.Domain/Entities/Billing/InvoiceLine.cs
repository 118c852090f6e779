/*
 * Holds one billed line as a snapshot of a transaction line's quantities, prices and tax figures,
 * plus its division and booking details. Invoice.AddTransaction fills it in, and the invoice's
 * totals, tax breakdown and division subtotals read only lines whose IsActive is true.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// One invoice line, copied from an operational transaction line.
/// Carries the business division so the invoice can report a division breakdown.
/// </summary>
public class InvoiceLine : AuditableEntity
{
    public int InvoiceId { get; set; }
    public int LineNumber { get; set; }

    /// <summary>
    /// This is the value the invoice's duplicate check compares against when a transaction is
    /// added.
    /// </summary>
    public int ServiceTransactionId { get; set; }
    public int ServiceTransactionLineId { get; set; }
    public int BusinessDivisionId { get; set; }
    public DivisionCode DivisionCode { get; set; }
    public string DivisionName { get; set; } = string.Empty;
    public string DivisionNameAr { get; set; } = string.Empty;

    public string BookingReference { get; set; } = string.Empty;
    public string TransactionNumber { get; set; } = string.Empty;
    public DateOnly ServiceDate { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal GrossAmount { get; set; }
    public decimal DiscountAmount { get; set; }
    public TaxCategoryCode TaxCategory { get; set; }
    public decimal VatRate { get; set; }
    public string? ExemptionReasonCode { get; set; }
    public string? ExemptionReason { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal VatAmount { get; set; }
    public decimal LineTotal { get; set; }
    /// <summary>
    /// Setting this to false removes the line from totals, breakdown, subtotals and the duplicate
    /// check; Invoice.Cancel sets it on every line.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
