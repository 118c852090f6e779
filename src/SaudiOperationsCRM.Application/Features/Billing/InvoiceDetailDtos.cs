/*
 * Converts an invoice entity and the seller company into read-only records for the invoice detail
 * view. ToDetail assembles the result: it takes the summary from ToSummary and the seller from
 * ToParty. It builds the buyer from the customer fields stored on the invoice itself. It projects
 * lines, tax breakdowns and division subtotals into lists, while the caller supplies the payments
 * and QR code already built.
 */
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed record InvoiceDetailDto(
    InvoiceSummaryDto Summary,
    PartyDto Seller,
    PartyDto Buyer,
    int PaymentTermsDays,
    PricingMode PricingMode,
    decimal SubtotalAmount,
    decimal DiscountAmount,
    decimal PreviousBalance,
    decimal CreditedAmount,
    decimal DebitedAmount,
    IReadOnlyList<InvoiceLineDto> Lines,
    IReadOnlyList<TaxBreakdownDto> TaxBreakdown,
    IReadOnlyList<DivisionSubtotalDto> DivisionSubtotals,
    IReadOnlyList<InvoicePaymentDto> Payments,
    string? SubmittedBy,
    DateTime? SubmittedAt,
    string? ApprovedBy,
    DateTime? ApprovedAt,
    string? IssuedBy,
    DateTime? IssuedAt,
    string? CancellationReason,
    string? RejectionReason,
    string? ZatcaMessage,
    string? QrCodeBase64,
    bool IsPreview);

public static class BillingMappings
{
    /// <summary>
    /// The display reference falls back to DraftReference while InvoiceNumber is null, so an
    /// invoice that has not been numbered still shows an identifier.
    /// </summary>
    public static InvoiceSummaryDto ToSummary(this Invoice i) => new(
        i.Id, i.InvoiceNumber ?? i.DraftReference, i.InvoiceNumber, i.Uuid,
        i.CorporateCustomerId, i.CustomerNameEn, i.CustomerNameAr,
        i.PeriodStart, i.PeriodEnd, i.InvoiceDate, i.DueDate, i.Status,
        i.TaxableAmount, i.VatAmount, i.GrandTotal, i.AmountPaid, i.BalanceDue,
        i.ZatcaStatus, i.IsDemoData);

    /// <summary>
    /// The address parts are joined in a fixed order with no checks, so a missing District still
    /// leaves its separator, giving ", ," in the text.
    /// </summary>
    public static PartyDto ToParty(this Company c) => new(
        c.NameEn, c.NameAr, c.VatNumber, c.CrNumber,
        $"{c.BuildingNumber} {c.Street}, {c.District}, {c.City} {c.PostalCode}",
        c.Phone, c.Email, c.Iban, c.BankName);

    /// <summary>
    /// Inactive lines are dropped unless the invoice is a Draft. Lines are sorted by division, then
    /// service date, then line number, so each division's lines stay together. The buyer has no
    /// phone, email or bank details. Every projection ends in ToList, so the record holds finished
    /// lists rather than deferred queries over the entity's collections.
    /// </summary>
    public static InvoiceDetailDto ToDetail(
        this Invoice i, Company company,
        IReadOnlyList<InvoicePaymentDto> payments,
        string? qrCode, bool isPreview = false) => new(
            i.ToSummary(),
            company.ToParty(),
            new PartyDto(i.CustomerNameEn, i.CustomerNameAr, i.CustomerVatNumber,
                i.CustomerCrNumber, i.CustomerAddress, null, null, null, null),
            i.PaymentTermsDays, i.PricingMode,
            i.SubtotalAmount, i.DiscountAmount, i.PreviousBalance,
            i.CreditedAmount, i.DebitedAmount,
            i.Lines.Where(l => l.IsActive || i.Status == InvoiceStatus.Draft)
                .OrderBy(l => l.DivisionCode).ThenBy(l => l.ServiceDate).ThenBy(l => l.LineNumber)
                .Select(l => new InvoiceLineDto(l.LineNumber, l.DivisionCode, l.DivisionName, l.DivisionNameAr,
                    l.BookingReference, l.TransactionNumber, l.ServiceDate, l.Description, l.Quantity,
                    l.UnitPrice, l.GrossAmount, l.DiscountAmount, l.TaxCategory, l.VatRate,
                    l.TaxableAmount, l.VatAmount, l.LineTotal)).ToList(),
            i.TaxBreakdowns.Select(t => new TaxBreakdownDto(t.TaxCategory, t.VatRate, t.TaxableAmount,
                t.VatAmount, t.ExemptionReason)).ToList(),
            i.DivisionSubtotals().Select(d => new DivisionSubtotalDto(d.Code, d.Name,
                d.Taxable, d.Vat, d.Total)).ToList(),
            payments,
            i.SubmittedBy, i.SubmittedAt, i.ApprovedBy, i.ApprovedAt, i.IssuedBy, i.IssuedAt,
            i.CancellationReason, i.RejectionReason, i.ZatcaStatusMessage,
            qrCode, isPreview);
}
