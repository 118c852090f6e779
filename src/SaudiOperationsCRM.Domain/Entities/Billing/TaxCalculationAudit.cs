/*
 * Stores a snapshot of how one document's tax was calculated: pricing mode, category, rate,
 * amounts and line count. RoundingRule is only a stored description and nothing here applies it.
 * DocumentType and DocumentId link the row to its document by value, with no navigation property.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Records how a taxable item was calculated: rounding rule, pricing mode,
/// tax category and rate.
/// </summary>
public class TaxCalculationAudit : AuditableEntity
{
    public string DocumentType { get; set; } = string.Empty;
    public int DocumentId { get; set; }
    public string DocumentReference { get; set; } = string.Empty;
    public PricingMode PricingMode { get; set; }
    public TaxCategoryCode TaxCategory { get; set; }
    public decimal VatRate { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal VatAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public string RoundingRule { get; set; } = "Line-level, 2dp, MidpointRounding.AwayFromZero";
    public int LineCount { get; set; }
    public DateTime CalculatedAt { get; set; }
}
