/*
 * Numbers one document type within a year. Next increments LastNumber and pads it to at least six
 * digits, so 42 becomes 000042; the caller must save the increment.
 */
using SaudiOperationsCRM.Domain.Common;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Yearly document-number series, e.g. CUST-2026-000001.
/// </summary>
public class DocumentSequence : BaseEntity, IConcurrencyAware
{
    public string DocumentType { get; set; } = string.Empty;
    public int Year { get; set; }
    public string Prefix { get; set; } = string.Empty;
    public long LastNumber { get; set; }
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    /// <summary>Returns the next formatted number without persisting (caller saves).</summary>
    public string Next()
    {
        LastNumber++;
        return $"{Prefix}-{Year}-{LastNumber:D6}";
    }
}
