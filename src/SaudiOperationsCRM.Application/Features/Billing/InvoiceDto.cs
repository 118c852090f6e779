using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>
/// List-weight invoice projection. No line items, no customer detail beyond the
/// columns needed to render the list (Id + English and Arabic names).
/// </summary>
/// <param name="Id">Invoice identity.</param>
/// <param name="Reference">Invoice number once issued, otherwise the draft reference (e.g. "DRF-2026-000001").</param>
/// <param name="InvoiceNumber">External invoice number printed on the PDF.</param>
/// <param name="Uuid">ZATCA invoice UUID identifier.</param>
/// <param name="CustomerId">Bill-to customer Id for quick filter / detail navigation.</param>
/// <param name="CustomerName">Customer legal name in English (for list display without a join).</param>
/// <param name="CustomerNameAr">Customer legal name in Arabic (for RTL rendering).</param>
/// <param name="PeriodStart">Service-period start (inclusive).</param>
/// <param name="PeriodEnd">Service-period end (inclusive).</param>
/// <param name="InvoiceDate">Issue date.</param>
/// <param name="DueDate">Payment due date.</param>
/// <param name="Status">Lifecycle state.</param>
/// <param name="TaxableAmount">Net of discount but before VAT.</param>
/// <param name="VatAmount">VAT amount in SAR.</param>
/// <param name="GrandTotal">TaxableAmount + VatAmount.</param>
/// <param name="AmountPaid">Sum of reconciled payments.</param>
/// <param name="BalanceDue">GrandTotal - AmountPaid.</param>
/// <param name="ZatcaStatus">ZATCA submission state.</param>
/// <param name="IsDemoData">True for rows seeded as demo data.</param>
public sealed record InvoiceSummaryDto(
    int Id,
    string Reference,
    string InvoiceNumber,
    Guid Uuid,
    int CustomerId,
    string CustomerName,
    string CustomerNameAr,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    DateOnly InvoiceDate,
    DateOnly? DueDate,
    InvoiceStatus Status,
    decimal TaxableAmount,
    decimal VatAmount,
    decimal GrandTotal,
    decimal AmountPaid,
    decimal BalanceDue,
    ZatcaStatus ZatcaStatus,
    bool IsDemoData);

/// <summary>
/// A single invoice line in the ZATCA line item shape.
/// Division columns travel with the DTO so a line can be displayed without
/// loading its parent booking or transaction entities.
/// </summary>
/// <param name="LineNumber">1-based ordinal within the invoice.</param>
/// <param name="Division">Revenue stream identifier (Tickets, RenroNex, Hotels).</param>
/// <param name="DivisionName">English display name (e.g. "Tickets").</param>
/// <param name="DivisionNameAr">Arabic display name (e.g. "تذاكر").</param>
/// <param name="BookingReference">Booking reference — business key for dedup. Empty string for lines without a booking parent.</param>
/// <param name="TransactionNumber">Transaction number; empty for Hotels.</param>
/// <param name="ServiceDate">Service date of the underlying transaction.</param>
/// <param name="Description">Display description for the PDF and downstream XML.</param>
/// <param name="Quantity">Positive for sales, negative for refunds / credits.</param>
/// <param name="UnitPrice">Per-unit price in SAR before discount.</param>
/// <param name="GrossAmount">Quantity * UnitPrice.</param>
/// <param name="DiscountAmount">Absolute value of any discount.</param>
/// <param name="TaxCategory">ZATCA TaxCategoryCode classification.</param>
/// <param name="VatRate">Applied VAT rate.</param>
/// <param name="TaxableAmount">GrossAmount - DiscountAmount.</param>
/// <param name="VatAmount">TaxableAmount * VatRate.</param>
/// <param name="LineTotal">TaxableAmount + VatAmount.</param>
public sealed record InvoiceLineDto(
    int LineNumber,
    DivisionCode Division,
    string DivisionName,
    string DivisionNameAr,
    string BookingReference,
    string TransactionNumber,
    DateOnly ServiceDate,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal GrossAmount,
    decimal DiscountAmount,
    TaxCategoryCode TaxCategory,
    decimal VatRate,
    decimal TaxableAmount,
    decimal VatAmount,
    decimal LineTotal);
