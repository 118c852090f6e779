/*
 * Renders invoices, receipts, account statements and landscape table exports as PDF byte arrays
 * using QuestPDF's fluent layout. Each public method wraps its layout in Invariant, so the
 * invariant culture governs every date and number string while GeneratePdf runs the layout
 * lambdas. The shared helpers Setup, Head, Cell and Footer give all four document kinds the same
 * page size, fonts, table styling and page-numbered footer. Invoices also branch on whether an
 * invoice number exists, which decides the draft or preview watermark, the title, the clearance
 * banner and whether a QR image appears. QR images come from QRCoder as PNG bytes.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QRCoder;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Infrastructure.Documents;

/// <summary>
/// PDF generation via QuestPDF.
/// Documents display consolidated numbers, division subtotals and the service-line annex,
/// keeping the divisions distinguishable in evidence. Arabic labels are included where the
/// PDF renderer's font supports them; no monetary value is ever relabelled.
/// </summary>
public sealed class QuestPdfDocumentService : IPdfDocumentService
{
    /// <summary>
    /// Brand colour used for titles, the rules under headers, the totals box border and table
    /// header backgrounds.
    /// </summary>
    private const string Primary = "#0F4C81";
    /// <summary>
    /// Shared by the explicit date formats and by Invariant, which sets it as the thread's culture
    /// while a document is generated.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Runs once before first use, so the process-wide QuestPDF licence and system-font settings
    /// are in place before any document is generated.
    /// </summary>
    static QuestPdfDocumentService()
    {
        QuestPDF.Settings.License = LicenseType.Community;
        QuestPDF.Settings.UseSystemFonts = true;
    }

    /// <summary>
    /// Passed as a font family list in Setup; QuestPDF tries the families in this order, so text
    /// one font cannot draw can fall back to the next.
    /// </summary>
    private static readonly string[] Fonts = ["Segoe UI", "Arial", "Tahoma"];

    /// <summary>
    /// Formats with the current culture, which is the invariant culture inside Invariant, so 1234.5
    /// becomes "SAR 1,234.50" and -100 becomes "SAR -100.00".
    /// </summary>
    private static string Sar(decimal v) => $"SAR {v:N2}";

    /// <summary>
    /// Calls GeneratePdf inside Invariant, because QuestPDF runs the layout lambdas only then and
    /// every culture-sensitive format must see the invariant culture.
    /// </summary>
    public byte[] Invoice(InvoiceDetailDto d) =>
        Invariant(() => InvoiceCore(d));

    private static byte[] InvoiceCore(InvoiceDetailDto d)
    {
        // The summary holds the serial, dates, status flags and the tax, paid and balance figures
        // read throughout the layout.
        var s = d.Summary;
        // A tax invoice only once it carries an accountable serial; everything else is a
        // clearly-marked draft/preview.
        bool isTaxInvoice = s.InvoiceNumber is not null;
        return Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Setup(page);
                // The watermark is exclusive: drafts and previews show "not a tax invoice", and
                // only numbered invoices flagged as demo data get the demo marking.
                if (!isTaxInvoice)
                {
                    // IsPreview only chooses the wording; the watermark itself appears because no
                    // invoice number exists yet.
                    Watermark(page, d.IsPreview ? "PREVIEW – NOT A TAX INVOICE" : "DRAFT – NOT A TAX INVOICE");
                }
                else if (s.IsDemoData)
                {
                    Watermark(page, "DEMO DATA – FICTIONAL");
                }

                // Header content repeats on every page, so seller identity and the document title
                // stay visible on multi-page invoices.
                page.Header().Column(col =>
                {
                    col.Item().Row(row =>
                    {
                        row.RelativeItem().Column(c =>
                        {
                            c.Item().Text(d.Seller.NameEn).FontSize(14).Bold().FontColor(Primary);
                            c.Item().Text(d.Seller.NameAr).FontSize(12).Bold();
                            c.Item().Text(d.Seller.Address).FontSize(8);
                            c.Item().Text($"VAT: {d.Seller.VatNumber}   CR: {d.Seller.CrNumber}").FontSize(8);
                        });
                        // A fixed 180-point right block holds the bilingual title; the seller
                        // block on the left takes the remaining width.
                        row.ConstantItem(180).AlignRight().Column(c =>
                        {
                            c.Item().AlignRight().Text(isTaxInvoice ? "TAX INVOICE" : "INVOICE (DRAFT)")
                                .FontSize(16).Bold().FontColor(Primary);
                            c.Item().AlignRight().Text(isTaxInvoice ? "فاتورة ضريبية" : "مسودة فاتورة").FontSize(13).Bold();
                            c.Item().AlignRight().Text("Consolidated · موحدة").FontSize(8);
                        });
                    });
                    // The orange banner shows only on numbered tax invoices whose ZatcaStatus is
                    // NotSubmitted; drafts never show it.
                    if (isTaxInvoice && s.ZatcaStatus == ZatcaStatus.NotSubmitted)
                    {
                        // Clearly visible on the PDF — a bilingual banner carrying
                        // the exact legally-required wording.
                        col.Item().PaddingTop(4).Background(Colors.Orange.Lighten4).Padding(4)
                            .Text("NOT SUBMITTED TO ZATCA FOR CLEARANCE/REPORTING · لم يتم إرسالها إلى هيئة الزكاة والضريبة والجمارك")
                            .FontSize(8).Bold().FontColor(Colors.Orange.Darken4);
                    }
                    col.Item().PaddingVertical(6).LineHorizontal(1).LineColor(Primary);
                });

                page.Content().Column(col =>
                {
                    col.Spacing(8);

                    // Buyer + invoice meta
                    col.Item().Row(row =>
                    {
                        // The buyer box and the meta table share the row equally, with a 10-point
                        // constant gap between them.
                        row.RelativeItem().Border(0.5f).BorderColor(Colors.Grey.Lighten1).Padding(6).Column(c =>
                        {
                            c.Item().Text("Bill To · العميل").FontSize(8).FontColor(Colors.Grey.Darken1);
                            c.Item().Text(d.Buyer.NameEn).Bold();
                            c.Item().Text(d.Buyer.NameAr);
                            // A missing buyer address prints as an empty line rather than failing.
                            c.Item().Text(d.Buyer.Address ?? "").FontSize(8);
                            c.Item().Text($"VAT: {d.Buyer.VatNumber}   CR: {d.Buyer.CrNumber}").FontSize(8);
                        });
                        row.ConstantItem(10);
                        row.RelativeItem().Border(0.5f).BorderColor(Colors.Grey.Lighten1).Padding(6).Table(t =>
                        {
                            t.ColumnsDefinition(c => { c.RelativeColumn(); c.RelativeColumn(); });
                            // A static local function cannot capture t, so the table descriptor is
                            // passed by ref; each call adds one label cell and one right-aligned
                            // bold value cell, forming one row of the two-column table.
                            static void kv(string k, string v, ref TableDescriptor t)
                            {
                                t.Cell().Text(k).FontSize(8).FontColor(Colors.Grey.Darken1);
                                t.Cell().AlignRight().Text(v).FontSize(8).Bold();
                            }
                            kv("Invoice No. · رقم الفاتورة", s.Reference, ref t);
                            // Dates use an explicit day/month/year pattern with the invariant
                            // culture, so a date of 5 March prints as "05/03/…" whatever the host
                            // culture is.
                            kv("Invoice Date · التاريخ", s.InvoiceDate.ToString("dd/MM/yyyy", Inv), ref t);
                            kv("Billing Period · الفترة", $"{s.PeriodStart:dd/MM/yyyy} – {s.PeriodEnd:dd/MM/yyyy}", ref t);
                            // With no due date the cell reads "On issue".
                            kv("Due Date · الاستحقاق", s.DueDate?.ToString("dd/MM/yyyy", Inv) ?? "On issue", ref t);
                            kv("Payment Terms", $"{d.PaymentTermsDays} days", ref t);
                            kv("UUID", s.Uuid.ToString(), ref t);
                        });
                    });

                    // Division subtotals
                    col.Item().Text("Division Summary · ملخص الأقسام").Bold().FontColor(Primary);
                    col.Item().Table(t =>
                    {
                        // A 3:1:1:1 split gives the division name half the table width and the
                        // three amount columns a sixth each.
                        t.ColumnsDefinition(c => { c.RelativeColumn(3); c.RelativeColumn(1); c.RelativeColumn(1); c.RelativeColumn(1); });
                        Head(t, "Division", "Taxable", "VAT", "Total");
                        foreach (var row in d.DivisionSubtotals)
                        {
                            // One row per division subtotal, in the order the DTO supplies them;
                            // amounts use N2, with thousands separators and two decimals.
                            t.Cell().Element(Cell).Text(row.Name);
                            t.Cell().Element(Cell).AlignRight().Text(row.TaxableAmount.ToString("N2"));
                            t.Cell().Element(Cell).AlignRight().Text(row.VatAmount.ToString("N2"));
                            t.Cell().Element(Cell).AlignRight().Text(row.Total.ToString("N2"));
                        }
                    });

                    // Service-line annex
                    col.Item().Text("Service Details · تفاصيل الخدمات").Bold().FontColor(Primary);
                    col.Item().Table(t =>
                    {
                        t.ColumnsDefinition(c =>
                        {
                            // The fixed widths keep date, booking, quantity and VAT% columns
                            // narrow; description gets four shares of the remaining space and the
                            // three amount columns one share each.
                            c.ConstantColumn(55); c.ConstantColumn(78); c.RelativeColumn(4);
                            c.ConstantColumn(32); c.RelativeColumn(1); c.ConstantColumn(34);
                            c.RelativeColumn(1); c.RelativeColumn(1);
                        });
                        Head(t, "Date", "Booking", "Description", "Qty", "Net", "VAT%", "VAT", "Total");
                        // GroupBy keeps divisions in first-appearance order and lines in their
                        // original order within each group, so lines of the same division are
                        // gathered under one shaded band even when they are not adjacent in the
                        // input.
                        foreach (var grp in d.Lines.GroupBy(l => l.DivisionName))
                        {
                            // The band spans all eight columns, so it occupies a whole row before
                            // that division's lines.
                            t.Cell().ColumnSpan(8).Background(Colors.Grey.Lighten3).Padding(3)
                                .Text(grp.Key).Bold().FontSize(8);
                            foreach (var l in grp)
                            {
                                t.Cell().Element(Cell).Text(l.ServiceDate.ToString("dd/MM/yyyy", Inv));
                                t.Cell().Element(Cell).Text(l.BookingReference);
                                t.Cell().Element(Cell).Text(l.Description);
                                // The "0.##" format drops trailing zeros: a quantity of 2 prints
                                // "2" and 1.5 prints "1.5".
                                t.Cell().Element(Cell).AlignRight().Text(l.Quantity.ToString("0.##"));
                                t.Cell().Element(Cell).AlignRight().Text(l.TaxableAmount.ToString("N2"));
                                // The rate is stored as a fraction, so 0.15 times 100 gives 15.00,
                                // which "0.##" prints as "15".
                                t.Cell().Element(Cell).AlignRight().Text($"{l.VatRate * 100:0.##}");
                                t.Cell().Element(Cell).AlignRight().Text(l.VatAmount.ToString("N2"));
                                t.Cell().Element(Cell).AlignRight().Text(l.LineTotal.ToString("N2"));
                            }
                        }
                    });

                    // Tax breakdown + QR + totals
                    col.Item().Row(row =>
                    {
                        row.RelativeItem().Column(c =>
                        {
                            c.Item().Text("VAT Breakdown · تفصيل الضريبة").FontSize(9).Bold();
                            // One row per tax breakdown entry; the category enum prints by its
                            // member name and the rate gets a percent sign, for example "15%".
                            c.Item().Table(t =>
                            {
                                t.ColumnsDefinition(x => { x.RelativeColumn(); x.RelativeColumn(); x.RelativeColumn(); x.RelativeColumn(); });
                                Head(t, "Category", "Rate", "Taxable", "VAT");
                                foreach (var b in d.TaxBreakdown)
                                {
                                    t.Cell().Element(Cell).Text(b.Category.ToString());
                                    t.Cell().Element(Cell).Text($"{b.Rate * 100:0.##}%");
                                    t.Cell().Element(Cell).AlignRight().Text(b.TaxableAmount.ToString("N2"));
                                    t.Cell().Element(Cell).AlignRight().Text(b.VatAmount.ToString("N2"));
                                }
                            });
                            // The QR image appears only on numbered invoices that also carry a QR
                            // string; the string is passed unchanged to QrPng as the encoded
                            // payload.
                            if (d.Summary.InvoiceNumber is not null && d.QrCodeBase64 is not null)
                            {
                                c.Item().PaddingTop(6).Width(90).Image(QrPng(d.QrCodeBase64));
                            }
                        });
                        row.ConstantItem(12);
                        // A fixed 230-point totals box sits right of the VAT breakdown, separated
                        // by a 12-point gap.
                        row.ConstantItem(230).Border(0.5f).BorderColor(Primary).Padding(6).Table(t =>
                        {
                            t.ColumnsDefinition(x => { x.RelativeColumn(); x.RelativeColumn(); });
                            // A different kv from the meta table's, scoped to this lambda; it
                            // formats amounts with Sar and can bold both the label and the value
                            // cell.
                            static void kv(string k, decimal v, bool bold, ref TableDescriptor t)
                            {
                                var cell = t.Cell().PaddingVertical(1).Text(k).FontSize(8);
                                if (bold) { cell.Bold(); }
                                var c2 = t.Cell().PaddingVertical(1).AlignRight().Text(Sar(v)).FontSize(8);
                                if (bold) { c2.Bold(); }
                            }
                            kv("Subtotal · المجموع", d.SubtotalAmount, false, ref t);
                            // Reductions are shown as negative amounts, so a 100 discount prints
                            // "SAR -100.00"; credit notes and amount paid follow the same rule,
                            // while debit notes stay positive.
                            kv("Discounts · الخصومات", -d.DiscountAmount, false, ref t);
                            kv("Taxable Amount · المبلغ الخاضع", s.TaxableAmount, false, ref t);
                            kv("VAT · ضريبة القيمة المضافة", s.VatAmount, false, ref t);
                            kv("Grand Total · الإجمالي", s.GrandTotal, true, ref t);
                            // Previous balance, credit note and debit note rows are added only
                            // when their amounts are non-zero, so the box length varies between
                            // invoices.
                            if (d.PreviousBalance != 0) { kv("Previous Balance · الرصيد السابق", d.PreviousBalance, false, ref t); }
                            if (d.CreditedAmount != 0) { kv("Credit Notes · إشعارات دائنة", -d.CreditedAmount, false, ref t); }
                            if (d.DebitedAmount != 0) { kv("Debit Notes · إشعارات مدينة", d.DebitedAmount, false, ref t); }
                            kv("Amount Paid · المدفوع", -s.AmountPaid, false, ref t);
                            // Grand total and remaining balance are the only bold rows; the
                            // remaining balance comes straight from the summary and is not
                            // recomputed from the rows above.
                            kv("Remaining Balance · المتبقي", s.BalanceDue, true, ref t);
                        });
                    });

                    // Bank details print only when an IBAN exists; a null bank name then prints as
                    // empty text.
                    if (d.Seller.Iban is not null)
                    {
                        col.Item().Text($"Bank: {d.Seller.BankName} · IBAN {d.Seller.Iban}").FontSize(8);
                    }
                });
                // Every document kind ends with the same footer, carrying the currency note and
                // "Page n / total".
                Footer(page);
            });
        })
        .GeneratePdf();
    }

    /// <summary>
    /// Receipt layout follows the invoice pattern: seller header, payment facts, then one table row
    /// per invoice allocation.
    /// </summary>
    public byte[] Receipt(ReceiptDto r)
    {
        return Invariant(() => Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Setup(page);
                page.Header().Column(c =>
                {
                    c.Item().Text(r.Seller.NameEn).FontSize(14).Bold().FontColor(Primary);
                    c.Item().Text(r.Seller.NameAr).Bold();
                    c.Item().PaddingTop(6).Text("PAYMENT RECEIPT · إيصال دفع").FontSize(16).Bold();
                    c.Item().PaddingVertical(4).LineHorizontal(1).LineColor(Primary);
                });
                page.Content().Column(c =>
                {
                    c.Spacing(6);
                    c.Item().Text($"Receipt No.: {r.ReceiptNumber}").Bold();
                    c.Item().Text($"Date: {r.PaymentDate.ToString("dd/MM/yyyy", Inv)}   Method: {r.Method}   Reference: {r.Reference}");
                    c.Item().Text($"Received from: {r.CustomerName} · {r.CustomerNameAr} (VAT {r.CustomerVat})");
                    c.Item().Text($"Amount received: {Sar(r.Amount)}").FontSize(13).Bold().FontColor(Primary);
                    c.Item().Table(t =>
                    {
                        t.ColumnsDefinition(x => { x.RelativeColumn(2); x.RelativeColumn(1); x.RelativeColumn(1); });
                        Head(t, "Invoice", "Allocated", "Invoice balance after");
                        // Each allocation shows the amount applied and that invoice's balance
                        // after this payment; any part not allocated is shown separately below as
                        // on account.
                        foreach (var a in r.Allocations)
                        {
                            t.Cell().Element(Cell).Text(a.InvoiceNumber);
                            t.Cell().Element(Cell).AlignRight().Text(a.Amount.ToString("N2"));
                            t.Cell().Element(Cell).AlignRight().Text(a.InvoiceBalanceAfter.ToString("N2"));
                        }
                    });
                    c.Item().Text($"Unallocated (on account): {Sar(r.Unallocated)}");
                    c.Item().Text($"Customer account balance after this payment: {Sar(r.CustomerBalanceAfter)}").Bold();
                });
                Footer(page);
            });
        })
        .GeneratePdf());
    }

    /// <summary>
    /// The statement table opens with the opening balance, lists entries, then closes with totals
    /// and the closing balance.
    /// </summary>
    public byte[] Statement(StatementDto st)
    {
        return Invariant(() => Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Setup(page);
                page.Header().Column(c =>
                {
                    c.Item().Text(st.Seller.NameEn).FontSize(14).Bold().FontColor(Primary);
                    c.Item().Text("STATEMENT OF ACCOUNT · كشف حساب").FontSize(15).Bold();
                    c.Item().Text($"{st.CustomerName} · {st.CustomerNameAr} · VAT {st.VatNumber}");
                    c.Item().Text($"Period: {st.From:dd/MM/yyyy} – {st.To:dd/MM/yyyy}").FontSize(9);
                    c.Item().PaddingVertical(4).LineHorizontal(1).LineColor(Primary);
                });
                page.Content().Column(c =>
                {
                    c.Item().Table(t =>
                    {
                        t.ColumnsDefinition(x =>
                        {
                            x.ConstantColumn(60); x.ConstantColumn(80); x.RelativeColumn(3);
                            x.RelativeColumn(1); x.RelativeColumn(1); x.RelativeColumn(1);
                        });
                        Head(t, "Date", "Reference", "Description", "Debit", "Credit", "Balance");
                        // Spanning five columns puts the opening balance under the Balance heading
                        // in the sixth column.
                        t.Cell().ColumnSpan(5).Element(Cell).Text("Opening balance").Bold();
                        t.Cell().Element(Cell).AlignRight().Text(st.OpeningBalance.ToString("N2")).Bold();
                        foreach (var e in st.Entries)
                        {
                            t.Cell().Element(Cell).Text(e.Date.ToString("dd/MM/yyyy", Inv));
                            t.Cell().Element(Cell).Text(e.Reference);
                            t.Cell().Element(Cell).Text(e.Description);
                            // Zero debits and credits are left blank, so each entry visibly shows
                            // only the side it affects.
                            t.Cell().Element(Cell).AlignRight().Text(e.Debit == 0 ? "" : e.Debit.ToString("N2"));
                            t.Cell().Element(Cell).AlignRight().Text(e.Credit == 0 ? "" : e.Credit.ToString("N2"));
                            t.Cell().Element(Cell).AlignRight().Text(e.Balance.ToString("N2"));
                        }
                        // A three-column span leaves the next three cells under Debit, Credit and
                        // Balance for the totals and closing balance.
                        t.Cell().ColumnSpan(3).Element(Cell).Text("Totals / Closing balance").Bold();
                        t.Cell().Element(Cell).AlignRight().Text(st.TotalDebits.ToString("N2")).Bold();
                        t.Cell().Element(Cell).AlignRight().Text(st.TotalCredits.ToString("N2")).Bold();
                        t.Cell().Element(Cell).AlignRight().Text(st.ClosingBalance.ToString("N2")).Bold();
                    });
                });
                Footer(page);
            });
        })
        .GeneratePdf());
    }

    // Basic table export (finance run CSV/Excel via ClosedXML; PDF uses QuestPDF tables).
    public byte[] Table(string title, string subtitle, IReadOnlyList<string> headers,
        IReadOnlyList<string[]> rows)
    {
        // Column count follows headers; QuestPDF places cells left to right and wraps, so each row
        // must hold exactly headers.Count cells or later cells shift into the wrong columns.
        return Invariant(() => Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Setup(page);
                // Applied after Setup so landscape overrides Setup's portrait A4; reversing the
                // two calls would leave the page portrait.
                page.Size(PageSizes.A4.Landscape());
                page.Header().Column(c =>
                {
                    c.Item().Text(title).FontSize(15).Bold().FontColor(Primary);
                    c.Item().Text(subtitle).FontSize(9).FontColor(Colors.Grey.Darken1);
                    c.Item().PaddingVertical(4).LineHorizontal(1).LineColor(Primary);
                });
                page.Content().Table(t =>
                {
                    t.ColumnsDefinition(c => { foreach (var _ in headers) { c.RelativeColumn(); } });
                    Head(t, headers.ToArray());
                    foreach (var row in rows)
                    {
                        foreach (var cell in row)
                        {
                            t.Cell().Element(Cell).Text(cell);
                        }
                    }
                });
                Footer(page);
            });
        })
        .GeneratePdf());
    }

    // Generate with a culture-stable map so "dd/MM/yyyy" (and any other locale-sensitive
    // conversion) can never fall back to Umm al-Qura / Arabic-Indic digits.
    private static byte[] Invariant(Func<byte[]> render)
    {
        // Both cultures are captured first so the finally block can restore them even when
        // rendering throws.
        var culture = CultureInfo.CurrentCulture;
        var uiCulture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentCulture = Inv;
            CultureInfo.CurrentUICulture = Inv;
            // The render delegate must call GeneratePdf itself; a deferred layout run after this
            // returns would see the caller's culture again.
            return render();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
        }
    }

    /// <summary>
    /// Shared page defaults: A4, 28-point margins and 9-point text in the fallback font list; text
    /// and cells that set their own size override it.
    /// </summary>
    private static void Setup(PageDescriptor page)
    {
        page.Size(PageSizes.A4);
        page.Margin(28);
        page.DefaultTextStyle(x => x.FontSize(9).FontFamily(Fonts));
    }

    /// <summary>
    /// Drawn on the foreground layer, so the rotated text lies over the page content instead of
    /// behind it.
    /// </summary>
    private static void Watermark(PageDescriptor page, string text) =>
        page.Foreground().AlignMiddle().AlignCenter().Rotate(-30)
            .Text(text).FontSize(40).Bold().FontColor("#22FF0000");

    private static void Footer(PageDescriptor page)
    {
        // CurrentPageNumber and TotalPages are filled in by QuestPDF during generation, giving
        // "Page 2 / 5" style numbering.
        page.Footer().AlignCenter().Text(t =>
        {
            t.Span("Generated by SaudiOperationsCRM · Amounts in Saudi Riyal (ر.س) · Page ").FontSize(7)
                .FontColor(Colors.Grey.Darken1);
            t.CurrentPageNumber().FontSize(7);
            t.Span(" / ").FontSize(7);
            t.TotalPages().FontSize(7);
        });
    }

    /// <summary>
    /// Puts the labels in the table header section, which QuestPDF repeats at the top of every page
    /// the table spans; callers pass as many labels as the table has columns.
    /// </summary>
    private static void Head(TableDescriptor t, params string[] headers) =>
        t.Header(h =>
        {
            foreach (var header in headers)
            {
                h.Cell().Background(Primary).Padding(3)
                    .Text(header).FontSize(8).Bold().FontColor(Colors.White);
            }
        });

    /// <summary>
    /// Used via Element(Cell) on body cells to give a light bottom rule, small padding and 8-point
    /// text.
    /// </summary>
    private static IContainer Cell(IContainer c) => c
        .BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2)
        .PaddingHorizontal(3).DefaultTextStyle(x => x.FontSize(8));

    /// <summary>
    /// Encodes the payload at error-correction level M and renders PNG bytes at 8 pixels per
    /// module; the generator and QR data are disposed once the bytes exist.
    /// </summary>
    private static byte[] QrPng(string payload)
    {
        using var gen = new QRCodeGenerator();
        using var data = gen.CreateQrCode(payload, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(data);
        return png.GetGraphic(8);
    }
}
