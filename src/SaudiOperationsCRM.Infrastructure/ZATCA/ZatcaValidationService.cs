/*
 * Checks a prepared document model against a fixed list of rules and collects every failure
 * instead of stopping at the first. Only errors decide validity; warnings are informational. The
 * XML passed with the model is checked for well-formedness only, not compared with the model.
 */
using System.Xml.Linq;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>
/// Internal business-rule validation of the prepared document. These checks mirror well-known
/// KSA rules (VAT format, counter, consistency); the ZATCA Compliance SDK remains the authority
/// and must be run before any live submission.
/// </summary>
public sealed class ZatcaValidationService : IZatcaValidationService
{
    public ZatcaValidationResult Validate(ZatcaDocumentModel m, string xml)
    {
        var errors = new List<string>();
        // This warning is always added, so Warnings is never empty, even for a fully valid
        // document.
        var warnings = new List<string>
        {
            "Validated with internal checks only — run the ZATCA Compliance SDK before production use."
        };

        if (!SaudiIdentifiers.IsValidVatNumber(m.Seller.VatNumber))
            errors.Add("BR-KSA-39: Seller VAT number must be 15 digits starting and ending with 3.");

        // Buyer VAT is required only for standard tax invoices; other invoice types skip this
        // check.
        if (m.InvoiceType == Domain.Enums.ZatcaInvoiceType.Standard
            && !SaudiIdentifiers.IsValidVatNumber(m.Buyer.VatNumber))
            errors.Add("Standard invoice: buyer VAT number is required and must be valid.");

        // Both address checks compare string length only: 4 characters for the building number and
        // 5 for the postal code.
        if (string.IsNullOrWhiteSpace(m.Seller.BuildingNumber) || m.Seller.BuildingNumber.Length != 4)
            errors.Add("Seller building number must be 4 digits (National Address).");

        if (string.IsNullOrWhiteSpace(m.Seller.PostalCode) || m.Seller.PostalCode.Length != 5)
            errors.Add("Seller postal code must be 5 digits.");

        if (m.Uuid == Guid.Empty)
            errors.Add("UUID is required.");

        if (m.InvoiceCounterValue <= 0)
            errors.Add("Invoice counter value (ICV) must be positive.");

        if (string.IsNullOrWhiteSpace(m.PreviousInvoiceHash))
            errors.Add("Previous invoice hash (PIH) is required.");

        if (m.Lines.Count == 0)
            errors.Add("At least one invoice line is required.");

        // Every non-Invoice document type needs both a billing reference and a stated reason.
        if (m.DocumentType != Domain.Enums.ZatcaDocumentType.Invoice && string.IsNullOrWhiteSpace(m.BillingReferenceNumber))
            errors.Add("Credit/debit notes must reference the original invoice.");

        if (m.DocumentType != Domain.Enums.ZatcaDocumentType.Invoice && string.IsNullOrWhiteSpace(m.AdjustmentReason))
            errors.Add("Credit/debit notes must state the reason for issuance.");

        // Consistency: line nets sum to the document net; VAT breakdown sums to the document VAT.
        var lineNetSum = m.Lines.Sum(l => l.TaxableAmount);
        // Each total comparison allows an absolute difference of 0.01, so 100.00 against 100.01
        // passes and against 100.02 fails.
        if (Math.Abs(lineNetSum - m.TaxExclusiveAmount) > 0.01m)
            errors.Add("Sum of line net amounts does not equal the tax-exclusive total.");

        var subtotalSum = m.TaxSubtotals.Sum(s => s.VatAmount);
        if (Math.Abs(subtotalSum - m.VatTotal) > 0.01m)
            errors.Add("Sum of VAT subtotals does not equal the VAT total.");

        // Example: a net of 1000.00 plus VAT of 150.00 needs an inclusive amount between 1149.99
        // and 1150.01.
        if (Math.Abs((m.TaxExclusiveAmount + m.VatTotal) - m.TaxInclusiveAmount) > 0.01m)
            errors.Add("Tax-inclusive total must equal tax-exclusive total + VAT.");

        // Precision: VAT should be taxable × rate at 2dp; larger differences are reported as warnings.
        foreach (var line in m.Lines)
        {
            // Rounding is half away from zero, and the rate is a fraction. For example, 99.99 ×
            // 0.15 = 14.9985, which rounds to 15.00, so a stored 14.99 differs by exactly 0.01 and
            // draws no warning. A mismatch here is only a warning, while a missing exemption code
            // below is an error.
            var expectedVat = Math.Round(line.TaxableAmount * line.VatRate, 2, MidpointRounding.AwayFromZero);
            if (Math.Abs(expectedVat - line.VatAmount) > 0.01m)
                warnings.Add($"Line {line.LineNumber}: VAT differs from taxable × rate by more than 0.01 (tax-inclusive rounding).");

            if (line.TaxCategory != Domain.Enums.TaxCategoryCode.S && string.IsNullOrWhiteSpace(line.ExemptionReasonCode))
                errors.Add($"Line {line.LineNumber}: category {line.TaxCategory} requires an exemption reason code.");
        }

        foreach (var st in m.TaxSubtotals)
        {
            var expected = Math.Round(st.TaxableAmount * st.VatRate, 2, MidpointRounding.AwayFromZero);
            // The tolerance grows with the number of lines, since each line may carry its own
            // rounding; with 3 lines a difference of up to 0.03 passes.
            if (Math.Abs(expected - st.VatAmount) > 0.01m * m.Lines.Count)
                warnings.Add($"Tax subtotal {st.TaxCategory}@{st.VatRate:P0}: VAT differs from taxable × rate beyond line rounding tolerance.");
        }

        try
        {
            // Parsing only proves the XML is well-formed; the parsed tree is thrown away.
            XDocument.Parse(xml);
        }
        catch (Exception ex)
        {
            errors.Add("XML is not well-formed: " + ex.Message);
        }

        return new ZatcaValidationResult(errors.Count == 0, errors, warnings);
    }
}
