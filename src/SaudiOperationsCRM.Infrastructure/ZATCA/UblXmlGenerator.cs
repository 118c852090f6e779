/*
 * Turns a ZatcaDocumentModel into invoice XML with LINQ to XML. Generate builds the root Invoice
 * element and appends, in a fixed order, the header fields, document references, seller and buyer
 * parties, delivery, payment means, tax totals, monetary totals and one InvoiceLine per model
 * line. Party and TaxCategory build the repeated sub-blocks, and Amount formats every money value
 * with its currency. No state is kept between calls, and the result is returned as one unformatted
 * string.
 */
using System.Globalization;
using System.Xml.Linq;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>
/// Builds a UBL 2.1 invoice per the ZATCA Phase-2 mandatory elements and
/// branch-specific invoice-type code. Field values mirror the frozen model.
/// </summary>
public sealed class UblXmlGenerator : IZatcaXmlGenerator
{
    /// <summary>
    /// Inv is the root's default namespace. The xmlns attributes on the root bind the cac, cbc and
    /// ext prefixes, so child elements serialize with those prefixes.
    /// </summary>
    private static readonly XNamespace Inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator and fixed digits whatever culture the
    /// server runs in.
    /// </summary>
    private static readonly CultureInfo C = CultureInfo.InvariantCulture;

    /// <summary>
    /// Elements appear in the output in the order of the Add calls, so a new element must be added
    /// at its matching position in the sequence.
    /// </summary>
    public string Generate(ZatcaDocumentModel m)
    {
        // Only Standard gets the first code; every other invoice type falls to the second. The
        // numeric DocumentType goes in the element text, and this code goes in the name attribute.
        var typeCode = m.InvoiceType == ZatcaInvoiceType.Standard ? "0100000" : "0200000";

        var doc = new XElement(Inv + "Invoice",
            new XAttribute(XNamespace.Xmlns + "cac", Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
            new XAttribute(XNamespace.Xmlns + "ext", Ext),
            new XElement(Cbc + "ProfileID", "reporting:1.0"),
            new XElement(Cbc + "ID", m.DocumentNumber),
            new XElement(Cbc + "UUID", m.Uuid),
            new XElement(Cbc + "IssueDate", m.IssueDateTimeUtc.AddHours(3).ToString("yyyy-MM-dd", C)),
            new XElement(Cbc + "IssueTime", m.IssueDateTimeUtc.AddHours(3).ToString("HH:mm:ss", C)),
            new XElement(Cbc + "InvoiceTypeCode", new XAttribute("name", typeCode), (int)m.DocumentType),
            new XElement(Cbc + "DocumentCurrencyCode", m.CurrencyCode),
            new XElement(Cbc + "TaxCurrencyCode", m.CurrencyCode));

        // The billing reference block is emitted only when a reference number is set.
        if (m.BillingReferenceNumber is not null)
        {
            doc.Add(new XElement(Cac + "BillingReference",
                new XElement(Cac + "InvoiceDocumentReference", new XElement(Cbc + "ID", m.BillingReferenceNumber))));
        }

        // ICV + PIH (mandatory additional references)
        doc.Add(
            new XElement(Cac + "AdditionalDocumentReference",
                new XElement(Cbc + "ID", "ICV"),
                new XElement(Cbc + "UUID", m.InvoiceCounterValue)),
            new XElement(Cac + "AdditionalDocumentReference",
                new XElement(Cbc + "ID", "PIH"),
                new XElement(Cac + "Attachment",
                    new XElement(Cbc + "EmbeddedDocumentBinaryObject",
                        new XAttribute("mimeCode", "text/plain"), m.PreviousInvoiceHash))));

        // The same Party builder serves both sides. Only isSeller changes how the registration
        // name is formed.
        doc.Add(
            Party(Cac + "AccountingSupplierParty", m.Seller, isSeller: true),
            Party(Cac + "AccountingCustomerParty", m.Buyer, isSeller: false));

        if (m.DeliveryDate.HasValue)
        {
            doc.Add(new XElement(Cac + "Delivery", new XElement(Cbc + "ActualDeliveryDate", m.DeliveryDate.Value.ToString("yyyy-MM-dd", C))));
        }

        // The payment means code is fixed. An instruction note is added only when the model
        // carries an AdjustmentReason.
        var paymentMeans = new XElement(Cac + "PaymentMeans", new XElement(Cbc + "PaymentMeansCode", "42"));
        if (m.AdjustmentReason is not null) paymentMeans.Add(new XElement(Cbc + "InstructionNote", m.AdjustmentReason));
        doc.Add(paymentMeans);

        // Two TaxTotal elements are emitted. This first one carries only the overall VAT amount,
        // while the second repeats it with one TaxSubtotal per entry in TaxSubtotals.
        doc.Add(new XElement(Cac + "TaxTotal",
            Amount(Cbc + "TaxAmount", m.VatTotal, m.CurrencyCode)));

        var taxTotal = new XElement(Cac + "TaxTotal", Amount(Cbc + "TaxAmount", m.VatTotal, m.CurrencyCode));
        foreach (var ts in m.TaxSubtotals)
        {
            taxTotal.Add(new XElement(Cac + "TaxSubtotal",
                Amount(Cbc + "TaxableAmount", ts.TaxableAmount, m.CurrencyCode),
                Amount(Cbc + "TaxAmount", ts.VatAmount, m.CurrencyCode),
                TaxCategory(Cac + "TaxCategory", ts.TaxCategory, ts.VatRate, ts.ExemptionReasonCode, ts.ExemptionReason)));
        }
        doc.Add(taxTotal);

        doc.Add(new XElement(Cac + "LegalMonetaryTotal",
            Amount(Cbc + "LineExtensionAmount", m.LineExtensionAmount, m.CurrencyCode),
            Amount(Cbc + "TaxExclusiveAmount", m.TaxExclusiveAmount, m.CurrencyCode),
            Amount(Cbc + "TaxInclusiveAmount", m.TaxInclusiveAmount, m.CurrencyCode),
            Amount(Cbc + "AllowanceTotalAmount", 0m, m.CurrencyCode),
            Amount(Cbc + "PayableAmount", m.PayableAmount, m.CurrencyCode)));

        foreach (var line in m.Lines)
        {
            var invoiceLine = new XElement(Cac + "InvoiceLine",
                new XElement(Cbc + "ID", line.LineNumber),
                new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", "PCE"), line.Quantity.ToString("0.###", C)),
                Amount(Cbc + "LineExtensionAmount", line.TaxableAmount, m.CurrencyCode));

            // The allowance block appears only for a positive discount. Zero or negative discounts
            // add nothing.
            if (line.DiscountAmount > 0)
            {
                invoiceLine.Add(new XElement(Cac + "AllowanceCharge",
                    new XElement(Cbc + "ChargeIndicator", "false"),
                    new XElement(Cbc + "AllowanceChargeReason", "Discount"),
                    Amount(Cbc + "Amount", line.DiscountAmount, m.CurrencyCode)));
            }

            invoiceLine.Add(
                new XElement(Cac + "TaxTotal",
                    Amount(Cbc + "TaxAmount", line.VatAmount, m.CurrencyCode),
                    Amount(Cbc + "RoundingAmount", line.LineTotal, m.CurrencyCode)),
                new XElement(Cac + "Item",
                    new XElement(Cbc + "Name", line.Description),
                    TaxCategory(Cac + "ClassifiedTaxCategory", line.TaxCategory, line.VatRate, null, null)),
                new XElement(Cac + "Price", Amount(Cbc + "PriceAmount", line.UnitPrice, m.CurrencyCode)));

            doc.Add(invoiceLine);
        }

        // XDocument.ToString leaves the declaration out, so it is written in front.
        var document = new XDocument(new XDeclaration("1.0", "UTF-8", null), doc);
        return document.Declaration + document.ToString(SaveOptions.DisableFormatting);
    }

    private static XElement Party(XName name, ZatcaParty p, bool isSeller)
    {
        var party = new XElement(Cac + "Party");
        // Identification and tax scheme blocks are left out when their numbers are null or empty.
        if (!string.IsNullOrEmpty(p.CrNumber))
        {
            party.Add(new XElement(Cac + "PartyIdentification",
                new XElement(Cbc + "ID", new XAttribute("schemeID", "CRN"), p.CrNumber)));
        }

        party.Add(new XElement(Cac + "PostalAddress",
            new XElement(Cbc + "StreetName", p.Street),
            new XElement(Cbc + "BuildingNumber", p.BuildingNumber),
            p.AdditionalNumber is null ? null : new XElement(Cbc + "PlotIdentification", p.AdditionalNumber),
            new XElement(Cbc + "CitySubdivisionName", p.District),
            new XElement(Cbc + "CityName", p.City),
            new XElement(Cbc + "PostalZone", p.PostalCode),
            new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", p.CountryCode))));

        if (!string.IsNullOrEmpty(p.VatNumber))
        {
            party.Add(new XElement(Cac + "PartyTaxScheme",
                new XElement(Cbc + "CompanyID", p.VatNumber),
                new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))));
        }

        // The seller's registration name joins the Arabic and English names with " | ", while the
        // buyer gets only NameEn.
        party.Add(new XElement(Cac + "PartyLegalEntity",
            new XElement(Cbc + "RegistrationName", isSeller
                ? p.NameAr + " | " + p.NameEn
                : p.NameEn)));

        return new XElement(name, party);
    }

    private static XElement TaxCategory(XName name, TaxCategoryCode code, decimal rate, string? reasonCode, string? reason)
    {
        // The rate is a fraction scaled to a percentage, so 0.15 is written as "15.00".
        var el = new XElement(name,
            new XElement(Cbc + "ID", code.ToString()),
            new XElement(Cbc + "Percent", (rate * 100m).ToString("0.00", C)));
        if (reasonCode is not null) el.Add(new XElement(Cbc + "TaxExemptionReasonCode", reasonCode));
        if (reason is not null) el.Add(new XElement(Cbc + "TaxExemptionReason", reason));
        el.Add(new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));
        return el;
    }

    /// <summary>
    /// Every amount is written with exactly two decimals and a currencyID attribute. For example,
    /// 1234.5 becomes "1234.50".
    /// </summary>
    private static XElement Amount(XName name, decimal value, string currency)
        => new(name, new XAttribute("currencyID", currency), value.ToString("0.00", C));
}
