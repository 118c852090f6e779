/*
 * The rows owned by a corporate customer (contacts, addresses, contracts, credit-limit history,
 * notes, documents, activity timeline) and the issuing company whose details head every invoice.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Crm;

/// <summary>
/// Created through CorporateCustomer.AddContact, which checks only that Name is non-empty.
/// </summary>
public class CustomerContact : AuditableEntity
{
    /// <summary>
    /// AddContact leaves this key at its default of 0.
    /// </summary>
    public int CorporateCustomerId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? JobTitle { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public bool IsPrimary { get; set; }
    /// <summary>Billing contacts receive the invoice e-mails.</summary>
    public bool IsBilling { get; set; }
}

/// <summary>
/// Added to a customer by AddAddress without any validation, so every field here may be null or
/// empty.
/// </summary>
public class CustomerAddress : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    public AddressType Type { get; set; }
    public string? BuildingNumber { get; set; }
    public string? Street { get; set; }
    public string? District { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? AdditionalNumber { get; set; }
    public string? ShortAddress { get; set; }
    /// <summary>
    /// Defaults to SA for a new row; SingleLine leaves the country out.
    /// </summary>
    public string? CountryCode { get; set; } = "SA";
    /// <summary>
    /// Nothing here keeps IsDefault to one address per customer.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>The address on one line, e.g. "1234 King Fahd Road, Al Olaya, Riyadh 12211".</summary>
    public string SingleLine => string.Join(", ", new[]
    {
        $"{BuildingNumber} {Street}".Trim(), District, $"{City} {PostalCode}".Trim(),
    }.Where(p => !string.IsNullOrWhiteSpace(p)));
}

/// <summary>
/// AddContract checks the dates and discount and sets Status to Active; the public setters skip
/// those checks when used directly.
/// </summary>
public class CustomerContract : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    public string ContractNumber { get; set; } = string.Empty;
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    /// <summary>
    /// A percentage from 0 to 100, not an amount; AddContract rejects values outside that range.
    /// </summary>
    public decimal DiscountPercent { get; set; }
    public string? Terms { get; set; }
    public ContractStatus Status { get; set; }
}

/// <summary>One credit limit over a period; EffectiveTo null means open-ended.</summary>
public class CustomerCreditLimit : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    /// <summary>
    /// SetCreditLimit stores the amount after FinancialRounding.Round.
    /// </summary>
    public decimal Amount { get; set; }
    public DateOnly EffectiveFrom { get; set; }
    /// <summary>
    /// When a new limit is added, SetCreditLimit sets this to the day before the new limit starts,
    /// which closes this range.
    /// </summary>
    public DateOnly? EffectiveTo { get; set; }
    public string? ApprovedBy { get; set; }
    public string? Reason { get; set; }
}

/// <summary>
/// AddNote requires non-empty Text; Author is stored unchecked.
/// </summary>
public class CustomerNote : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    public string Text { get; set; } = string.Empty;
    public string? Author { get; set; }
}

public class CustomerDocument : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    public string Category { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string StoredFileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public DateOnly? ExpiryDate { get; set; }
}

/// <summary>
/// Rows are appended by CorporateCustomer.LogActivity, which requires a non-empty ActivityType and
/// accepts any Description.
/// </summary>
public class CustomerActivity : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    /// <summary>
    /// LogActivity fills this from the UTC clock at the moment of logging.
    /// </summary>
    public DateTime OccurredAt { get; set; }
    /// <summary>e.g. RentalBooked, AddressAdded, DocumentUploaded.</summary>
    public string ActivityType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

/// <summary>The issuing company; the one with IsDefault heads new invoices.</summary>
public class Company : AuditableEntity
{
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string CrNumber { get; set; } = string.Empty;
    public string VatNumber { get; set; } = string.Empty;
    public string? BuildingNumber { get; set; }
    public string? Street { get; set; }
    public string? District { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? AdditionalNumber { get; set; }
    /// <summary>
    /// Defaults to SA, like CustomerAddress.CountryCode.
    /// </summary>
    public string? CountryCode { get; set; } = "SA";
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? BankName { get; set; }
    public string? Iban { get; set; }
    /// <summary>
    /// No code here keeps IsDefault to a single company.
    /// </summary>
    public bool IsDefault { get; set; }
    public bool IsDemoData { get; set; }
}
