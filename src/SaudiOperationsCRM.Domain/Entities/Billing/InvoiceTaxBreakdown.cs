/*
 * Stores one row of an invoice's VAT summary. Invoice.RecalculateTotals clears and rebuilds these
 * rows, one per distinct category, rate and exemption reason among the active lines.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Taxable amount and VAT grouped by tax category, rate and exemption reason.
/// </summary>
public class InvoiceTaxBreakdown : AuditableEntity
{
    public int InvoiceId { get; set; }
    public TaxCategoryCode TaxCategory { get; set; }
    public decimal VatRate { get; set; }
    public string? ExemptionReasonCode { get; set; }
    public string? ExemptionReason { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal VatAmount { get; set; }
}
