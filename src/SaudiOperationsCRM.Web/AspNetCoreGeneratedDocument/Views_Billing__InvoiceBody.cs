/*
 * Renders the invoice body as HTML from an InvoiceDetailDto, in one pass through ExecuteAsync. The
 * method alternates fixed markup with values read from Model and its Summary, in on-screen order:
 * seller and buyer cards, the period and terms line, one card per division, the grouped line-item
 * table, the VAT breakdown and the totals column. No amount is calculated here: every figure
 * passes through a Ui helper as it arrives, and the only transformations are percent scaling and
 * grouping lines by division. The framework fills the injected helper properties at the end of the
 * class before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using SaudiOperationsCRM.Web;
    using SaudiOperationsCRM.Web.Infrastructure;
    using Microsoft.AspNetCore.Http;
    using SaudiOperationsCRM.Application.Features.Billing;
    #line default
    #line hidden

    /// <summary>
    /// The identifier links this page class to its view path, so the Razor runtime resolves a
    /// partial request for that path to this type; CreateNewOnMetadataUpdate lets hot reload swap
    /// in a new type instead of editing this one in place.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Billing/_InvoiceBody.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Billing__InvoiceBody : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<SaudiOperationsCRM.Application.Features.Billing.InvoiceDetailDto>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole body sequentially, so output order is exactly statement order. Moving a
        /// Write between two WriteLiteral calls moves it inside different HTML tags. The method has
        /// no await, which is why the async-without-await warning is switched off around it. Model
        /// must be non-null, and so must Seller, Buyer, Summary and every collection read below; a
        /// null one throws NullReferenceException partway through, after part of the markup has
        /// already been written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (2,2)-(4,2) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
  
    // Shared body partial. Pure presentation: every figure shown here was already
    // computed by the service; the partial never totals anything.
    var summary = Model.Summary;

#line default
#line hidden
#nullable disable
            // WriteLiteral emits its string as raw markup, while Write HTML-encodes the values it
            // receives. This is why names, addresses and descriptions from the model can appear
            // inside tags without breaking the page.
            WriteLiteral("<div class=\"row g-3 mb-3\">\n    <div class=\"col-md-6\"><div class=\"card h-100\"><div class=\"card-body small\">\n        <div class=\"text-body-secondary text-uppercase\">Seller</div>\n        <strong>");
            #nullable restore
#line (8,17)-(8,34) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The English and Arabic names sit side by side. The Arabic one is wrapped in a dir="rtl" span so
// its right-to-left text does not reorder the surrounding left-to-right line.
Write(Model.Seller.NameEn);

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong> <span dir=\"rtl\">");
            #nullable restore
#line (8,54)-(8,71) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Seller.NameAr);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span><br />VAT ");
            #nullable restore
#line (8,92)-(8,113) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The VAT and CR numbers are written as stored. Their labels and the middle-dot separator are
// fixed text in the literals, so an empty value still leaves its label showing.
Write(Model.Seller.VatNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral(" · CR ");
            #nullable restore
#line (8,136)-(8,156) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Seller.CrNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral("<br />");
            #nullable restore
#line (8,164)-(8,184) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Seller.Address);

#line default
#line hidden
#nullable disable
            // The buyer card repeats the seller card's markup field for field. Both use h-100
            // cards in a two-column row, so they stay the same height side by side on medium and
            // wider screens.
            WriteLiteral("\n    </div></div></div>\n    <div class=\"col-md-6\"><div class=\"card h-100\"><div class=\"card-body small\">\n        <div class=\"text-body-secondary text-uppercase\">Buyer</div>\n        <strong>");
            #nullable restore
#line (12,17)-(12,33) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Buyer.NameEn);

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong> <span dir=\"rtl\">");
            #nullable restore
#line (12,53)-(12,69) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Buyer.NameAr);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span><br />VAT ");
            #nullable restore
#line (12,90)-(12,110) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Buyer.VatNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral(" · CR ");
            #nullable restore
#line (12,132)-(12,152) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Buyer.CrNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral("<br />");
            #nullable restore
#line (12,160)-(12,179) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Model.Buyer.Address);

#line default
#line hidden
#nullable disable
            // The period line sits inside the buyer card and reads Summary, not the model root,
            // for all four dates. Its separators are an en dash between the period bounds and
            // middle dots between the other items.
            WriteLiteral("\n        <div class=\"mt-1\">Period ");
            #nullable restore
#line (13,35)-(13,70) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Date(summary.PeriodStart));

#line default
#line hidden
#nullable disable
            WriteLiteral(" – ");
            #nullable restore
#line (13,75)-(13,108) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Date(summary.PeriodEnd));

#line default
#line hidden
#nullable disable
            WriteLiteral(" · invoice date ");
            #nullable restore
#line (13,129)-(13,163) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Date(summary.InvoiceDate));

#line default
#line hidden
#nullable disable
            WriteLiteral(" · due ");
            #nullable restore
#line (13,170)-(13,197) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Date(summary.DueDate));

#line default
#line hidden
#nullable disable
            WriteLiteral(" · ");
            #nullable restore
#line (13,200)-(13,220) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// PaymentTermsDays is written raw, followed by the literal " days". A value of 30 therefore reads
// "· 30 days · prices" before the pricing mode.
Write(Model.PaymentTermsDays);

#line default
#line hidden
#nullable disable
            WriteLiteral(" days · prices ");
            #nullable restore
#line (13,232)-(13,250) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// PricingMode is written through Write, so its default string form is what appears after "prices".
Write(Model.PricingMode);

#line default
#line hidden
#nullable disable
            // Closes both party cards and the first row, then opens the row that holds the
            // division cards. That row is written even when DivisionSubtotals is empty, leaving an
            // empty row div.
            WriteLiteral("</div>\n    </div></div></div>\n</div>\n<div class=\"row g-3 mb-3\">\n");
            #nullable restore
#line (17,5)-(17,39) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// One KPI card per DivisionSubtotals entry, in the collection's own order. This loop does not sort
// or filter, so duplicate divisions in the collection become duplicate cards.
foreach (var d in Model.DivisionSubtotals)
{

#line default
#line hidden
#nullable disable
            // col-6 col-xl-3 puts two cards per line below the xl breakpoint and four per line at
            // xl and above. A fifth division wraps onto a new line.
            WriteLiteral("        <div class=\"col-6 col-xl-3\"><div class=\"card kpi\"><div class=\"card-body\"><div class=\"label\">");
            #nullable restore
#line (18,156)-(18,177) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Division(d.Division));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div><div class=\"value\">");
            #nullable restore
#line (18,194)-(18,219) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The headline value goes through Ui.Sar, while the VAT and total underneath go through Ui.Money.
// The card's large figure and its small figures can therefore be formatted differently.
Write(Ui.Sar(d.TaxableAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div><div class=\"small text-body-secondary\">VAT ");
            #nullable restore
#line (18,275)-(18,297) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(d.VatAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral(" · total ");
            #nullable restore
#line (18,311)-(18,328) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(d.Total));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div></div></div></div>\n");
            #nullable restore
#line (19,1)-(19,5) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            // Closes the division row and opens the line-item table. The header row has twelve
            // cells, and the colspan="12" on the group and empty-state rows below relies on that
            // count; adding or removing a column means changing both.
            WriteLiteral("</div>\n<div class=\"card mb-3\"><div class=\"card-body p-0\"><div class=\"table-responsive\">\n<table class=\"table table-sm align-middle mb-0\">\n    <thead><tr><th>#</th><th>");
            #nullable restore
#line (23,43)-(23,66) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// Only some headers (Division, Date, Taxable, VAT, Total) go through Ui.T. The others are fixed
// English text in the literals.
Write(Ui.T("Division"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th><th>Booking</th><th>");
            #nullable restore
#line (23,72)-(23,91) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("Date"));

#line default
#line hidden
#nullable disable
            // Cells with class "num" are the numeric columns. The data rows apply the same class
            // to the same positions, so header and values line up.
            WriteLiteral("</th><th>Description</th><th class=\"num\">Qty</th><th class=\"num\">Unit</th><th class=\"num\">Disc.</th><th>Tax</th><th class=\"num\">");
            #nullable restore
#line (23,204)-(23,226) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("Taxable"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th><th class=\"num\">");
            #nullable restore
#line (23,233)-(23,252) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("VAT"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th><th class=\"num\">");
            #nullable restore
#line (23,260)-(23,280) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("Total"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th></tr></thead>\n    <tbody>\n");
            #nullable restore
#line (25,5)-(25,105) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// GroupBy returns groups in the order each Division key first appears in Lines, and keeps the
// lines within each group in their original order. If Lines alternates A, B, A, for example, both
// A lines appear under the first A header before the B group.
foreach (var group in Model.Lines.GroupBy(l => l.Division))
{

#line default
#line hidden
#nullable disable
            // Each group opens with a full-width shaded row spanning all twelve columns. It shows
            // the group key passed through Ui.Division.
            WriteLiteral("        <tr class=\"table-light\"><td colspan=\"12\" class=\"fw-semibold\">");
            #nullable restore
#line (26,74)-(26,96) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Division(group.Key));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n");
            #nullable restore
#line (27,13)-(27,33) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
    // Writes one table row per line in the group. Each row has exactly twelve cells, matching the
    // header.
    foreach (var l in group)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <tr><td>");
            #nullable restore
#line (28,20)-(28,40) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(l.LineNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"small\">");
            #nullable restore
#line (28,52)-(28,70) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The Division column shows the line's own DivisionName, while the group header above derives its
// label from the Division key. The two come from different properties and are not checked against
// each other.
Write(l.DivisionName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"text-nowrap small\">");
            #nullable restore
#line (28,85)-(28,107) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(l.BookingReference);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td>");
            #nullable restore
#line (28,116)-(28,142) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Date(l.ServiceDate));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"small\">");
            #nullable restore
#line (28,154)-(28,172) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(l.Description);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"num\">");
            #nullable restore
#line (29,34)-(29,55) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The "0.###" format shows at most three decimals and drops trailing zeros, using the current
// culture's decimal separator. For example, 2.500 prints as 2.5, 3 as 3, and 1.2346 rounds to
// 1.235.
Write(l.Quantity.ToString("0.###"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (29,69)-(29,92) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// Unit price and discount are written as given. The row never recomputes quantity × price minus
// discount, so what the line shows is exactly what the service supplied.
Write(Ui.Money(l.UnitPrice));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (29,104)-(29,130) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(l.DiscountAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"small\">");
            #nullable restore
#line (30,35)-(30,54) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The Tax cell combines the category code, a space and the rate. The percent sign comes from the
// next literal.
Write(l.TaxCategory);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            #nullable restore
#line (30,56)-(30,104) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// VatRate is a decimal fraction scaled to a percentage; the 100m literal makes this decimal
// arithmetic. Under "0.##", 0.15 becomes 15.00 and prints as 15, 0.075 prints as 7.5, and 0 prints
// as 0.
Write((l.VatRate * 100m).ToString("0.##"));

#line default
#line hidden
#nullable disable
            WriteLiteral("%</td><td class=\"num\">");
            #nullable restore
#line (30,117)-(30,141) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// Taxable, VAT and line total are the last three cells, in the same order as the Taxable, VAT and
// Total headers.
Write(Ui.Money(l.TaxableAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (30,150)-(30,170) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(l.VatAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (30,179)-(30,198) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(l.LineTotal));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n");
            #nullable restore
#line (31,13)-(31,19) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
    }

#line default
#line hidden
#nullable disable
            #nullable restore
#line (32,5)-(32,9) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            #nullable restore
#line (33,5)-(33,24) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// This check runs after the grouping loop. When Lines is empty, GroupBy yields no groups, so this
// placeholder is the only row in tbody. When there is at least one line, it is skipped.
if (Model.Lines.Count == 0)
{

#line default
#line hidden
#nullable disable
            // The placeholder spans all twelve columns so it centres across the full table width.
            WriteLiteral(" <tr><td colspan=\"12\" class=\"text-center text-body-secondary py-3\">No billable services in this period.</td></tr> ");
            #nullable restore
#line (33,205)-(33,209) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            // Closes the line-item table and opens the lower row. Its left card holds the VAT
            // breakdown, whose Taxable and VAT headers follow.
            WriteLiteral("    </tbody>\n</table></div></div></div>\n<div class=\"row g-3\">\n    <div class=\"col-md-6\"><div class=\"card\"><div class=\"card-body\">\n        <h2 class=\"h6\">VAT breakdown</h2>\n        <table class=\"table table-sm mb-0\"><thead><tr><th>Category</th><th class=\"num\">Rate</th><th class=\"num\">");
            #nullable restore
#line (37,163)-(37,185) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("Taxable"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th><th class=\"num\">");
            #nullable restore
#line (37,192)-(37,211) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.T("VAT"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th></tr></thead>\n        <tbody>");
            #nullable restore
#line (38,17)-(38,42) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// One row per TaxBreakdown entry, in the collection's order. An empty collection leaves an empty
// tbody under the headers.
foreach (var t in Model.TaxBreakdown)
{

#line default
#line hidden
#nullable disable
            WriteLiteral(" <tr><td>");
            #nullable restore
#line (39,24)-(39,44) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(t.Category);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            #nullable restore
#line (39,46)-(39,110) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// A null ExemptionReason adds nothing after the category. Any non-null reason, even an empty one,
// is prefixed with "· ", so "Z" with reason "Export" reads "Z · Export".
Write(t.ExemptionReason == null ? "" : "· " + t.ExemptionReason);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (39,122)-(39,151) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The rate is scaled to a percentage and formatted the same way as the line-level VatRate. For
// example, 0.15 prints as 15% and 0.05 as 5%.
Write((t.Rate * 100m).ToString("0.##"));

#line default
#line hidden
#nullable disable
            WriteLiteral("%</td><td class=\"num\">");
            #nullable restore
#line (39,163)-(39,192) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(t.TaxableAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td><td class=\"num\">");
            #nullable restore
#line (39,204)-(39,230) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(t.VatAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr> ");
            #nullable restore
#line (39,233)-(39,237) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            // The right card holds the totals column. Each row pairs a fixed English label with
            // one value.
            WriteLiteral("</tbody></table>\n    </div></div></div>\n    <div class=\"col-md-6\"><div class=\"card\"><div class=\"card-body\">\n        <table class=\"table table-sm mb-0\">\n            <tr><td>Subtotal</td><td class=\"num\">");
            #nullable restore
#line (44,45)-(44,67) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// Subtotal and Discount come from the model root, while the taxable, VAT and grand total rows
// below come from Summary. No row is derived from another on this page.
Write(Ui.Sar(Model.SubtotalAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            <tr><td>Discount</td><td class=\"num\">");
            #nullable restore
#line (45,44)-(45,67) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Sar(Model.DiscountAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            <tr><td>Total taxable amount</td><td class=\"num\">");
            #nullable restore
#line (46,57)-(46,79) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The three summary rows go through Ui.Sar, and the grand total row is styled bold and larger to
// mark it as the invoice total.
Write(Ui.Sar(summary.TaxableAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            <tr><td>Total VAT</td><td class=\"num\">");
            #nullable restore
#line (47,38)-(47,57) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Sar(summary.VatAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            <tr class=\"fw-bold fs-6\"><td>Invoice total (incl. VAT)</td><td class=\"num\">");
            #nullable restore
#line (48,67)-(48,88) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Sar(summary.GrandTotal));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n");
            #nullable restore
#line (49,13)-(49,52) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The credit-note row appears only when CreditedAmount is non-zero, so an invoice without credits
// shows no such row.
if (Model.CreditedAmount != 0m)
{

#line default
#line hidden
#nullable disable
            // The minus sign (U+2212) is fixed text in the markup, not the sign of the value. A
            // stored 50 therefore reads "−" followed by Ui.Money's output for 50.
            WriteLiteral(" <tr><td>Credit notes</td><td class=\"num\">−");
            #nullable restore
#line (50,67)-(50,95) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(Model.CreditedAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr> ");
            #nullable restore
#line (50,98)-(50,102) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            #nullable restore
#line (51,13)-(51,50) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The debit-note row appears on the same non-zero rule as credits, but with no sign prefix.
if (Model.DebitedAmount != 0m)
{

#line default
#line hidden
#nullable disable
            WriteLiteral(" <tr><td>Debit notes</td><td class=\"num\">");
            #nullable restore
#line (52,61)-(52,88) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(Model.DebitedAmount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr> ");
            #nullable restore
#line (52,91)-(52,95) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
}

#line default
#line hidden
#nullable disable
            // The Paid row is always shown, even when AmountPaid is zero. Unlike the credit and
            // debit rows, it has no condition.
            WriteLiteral("            <tr><td>Paid</td><td class=\"num\">");
            #nullable restore
#line (53,37)-(53,58) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(summary.AmountPaid));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td></tr>\n            <tr class=\"fw-semibold\"><td>");
            #nullable restore
#line (54,42)-(54,61) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// The label is Ui.T("Balance") followed by the fixed text " due", so only the first word passes
// through Ui.T.
Write(Ui.T("Balance"));

#line default
#line hidden
#nullable disable
            WriteLiteral(" due</td><td class=\"num\">");
            #nullable restore
#line (54,70)-(54,90) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
// BalanceDue is read from Summary as supplied. This page does not derive it from the total,
// credits, debits and payments above it.
Write(Ui.Sar(summary.BalanceDue));

#line default
#line hidden
#nullable disable
            // The previous balance is shown muted and labelled as information. It sits after the
            // balance-due row and plays no part in any figure on this page.
            WriteLiteral("</td></tr>\n            <tr class=\"small text-body-secondary\"><td>Previous account balance (information)</td><td class=\"num\">");
            #nullable restore
#line (55,104)-(55,134) "H:\saudi_tech_ops\src\SaudiOperationsCRM.Web\Views\Billing\_InvoiceBody.cshtml"
Write(Ui.Money(Model.PreviousBalance));

#line default
#line hidden
#nullable disable
            // Closes the totals table, both cards and the lower row. This is the last markup
            // ExecuteAsync writes.
            WriteLiteral("</td></tr>\n        </table>\n    </div></div></div>\n</div>\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// The properties marked RazorInject are set by the framework when the page is activated,
        /// before ExecuteAsync runs. The default! initializer only silences the nullable warning
        /// until then, and the private setters keep other code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// The HTML helper is typed to InvoiceDetailDto, matching the page's model type, so any
        /// model-based expressions made through it resolve against the same Model used above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<SaudiOperationsCRM.Application.Features.Billing.InvoiceDetailDto> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
