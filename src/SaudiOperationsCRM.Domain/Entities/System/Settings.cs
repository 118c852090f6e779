/*
 * Configuration records: key/value application settings, VAT configurations (each convertible to
 * the TaxRate the tax engine applies), currencies, and the log of notifications sent.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Entities.System;

public class ApplicationSetting : AuditableEntity
{
    public string Group { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string? Description { get; set; }
}

/// <summary>A VAT rule, e.g. VAT-S-15 (category S at 0.15) or VAT-Z-INTL (zero-rated).</summary>
public class TaxConfiguration : MasterEntity
{
    public string Code { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public TaxCategoryCode Category { get; set; }
    /// <summary>A fraction: 0.15 for 15 percent.</summary>
    public decimal Rate { get; set; }
    /// <summary>
    /// Optional exemption code and text; ToTaxRate passes both unchanged into the TaxRate alongside
    /// the category.
    /// </summary>
    public string? ExemptionReasonCode { get; set; }
    public string? ExemptionReason { get; set; }
    public DateOnly EffectiveFrom { get; set; }
    public DateOnly? EffectiveTo { get; set; }
    public bool IsDefault { get; set; }

    /// <summary>
    /// Builds a TaxRate from this configuration's Id, Category, Rate and exemption fields, in that
    /// order. Rate stays a fraction, so 0.15 reaches the TaxRate as 0.15, not 15. EffectiveFrom,
    /// EffectiveTo and IsDefault are not carried over, so the resulting TaxRate holds no validity
    /// window or default flag.
    /// </summary>
    public TaxRate ToTaxRate() => new(Id, Category, Rate, ExemptionReasonCode, ExemptionReason);
}

public class CurrencyConfiguration : AuditableEntity
{
    public string Code { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    /// <summary>
    /// New currency records start with two decimal places unless set otherwise.
    /// </summary>
    public int DecimalPlaces { get; set; } = 2;
    public bool IsBaseCurrency { get; set; }
}

public class NotificationLog : AuditableEntity
{
    public NotificationChannel Channel { get; set; }
    public string Recipient { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    /// <summary>
    /// Names the kind of record the notification concerns; with RelatedEntityId it points at one
    /// record, and both may be null.
    /// </summary>
    public string? RelatedEntity { get; set; }
    public int? RelatedEntityId { get; set; }
    public NotificationStatus Status { get; set; }
    /// <summary>
    /// Nullable; Status, not this stamp, records whether sending succeeded.
    /// </summary>
    public DateTime? SentAt { get; set; }
    public string? Error { get; set; }
}
