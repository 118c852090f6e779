/* The PDF documents through QuestPdfDocumentService as the app's container resolves it: invoices
   (issued with QR, draft with its marking), receipts and statements carry the figures of the DTO
   they were given. Text is read back with PdfPig. */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Tests.Support;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace SaudiOperationsCRM.Tests.Documents;

/// <summary>
/// Tests in this collection share one AppFactory, and the queries below read it with FirstAsync,
/// which throws unless its database already holds an issued invoice and a payment with allocations.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class PdfDocumentTests(AppFactory app)
{
    /// <summary>
    /// N2 uses the current culture's separators, so with an English culture 1150m gives "SAR
    /// 1,150.00"; the PDF must print the same form for the Contains checks to match.
    /// </summary>
    private static string Sar(decimal v) => $"SAR {v:N2}";

    /// <summary>The words of every page, one space apart (words keep their reading order, table
    /// rows need not), the letters drawn at a slant (the watermark) and the number of images.</summary>
    private static (string Text, string Slanted, int Images, PdfDocument Pdf) Read(byte[] bytes)
    {
        // The caller owns the returned PdfDocument and disposes it, which is why it travels in the
        // tuple rather than being closed here.
        var pdf = PdfDocument.Open(bytes);
        var pages = pdf.GetPages().ToList();
        // Because words are joined by single spaces, a search with a space on one side, such as
        // "INV-1 ", matches only where a word ends, not inside "INV-10". Letters with
        // TextOrientation.Other are the ones drawn at an angle that is not a right angle.
        return (string.Join(" ", pages.Select(p => string.Join(" ", p.GetWords().Select(w => w.Text)))),
            string.Concat(pages.SelectMany(p => p.Letters).Where(l => l.TextOrientation == TextOrientation.Other).Select(l => l.Value)),
            pages.Sum(p => p.GetImages().Count()), pdf);
    }

    [Fact]
    public async Task Issued_invoice_shows_its_figures_and_QR_and_a_draft_is_marked_without_QR()
    {
        // The DbContext and the query services are scoped, so they are resolved from one scope,
        // which is disposed at the end of the test.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        var queries = scope.ServiceProvider.GetRequiredService<IInvoiceQueries>();
        var pdf = scope.ServiceProvider.GetRequiredService<IPdfDocumentService>();

        // Only an invoice with a number counts as issued here; the draft case below is built from
        // it rather than read from the database.
        var issuedId = await db.Invoices.Where(i => i.InvoiceNumber != null).Select(i => i.Id).FirstAsync();
        var issued = await queries.GetAsync(issuedId);
        var (text, slanted, images, doc) = Read(pdf.Invoice(issued));
        using (doc)
        {
            Assert.Contains("TAX INVOICE", text);
            Assert.Contains(issued.Summary.InvoiceNumber, text);
            Assert.Contains(issued.Buyer.NameEn, text);
            Assert.Contains(issued.Seller.NameEn, text);
            // Table rows may come out in any order, so each line is checked on its own rather than
            // as a sequence.
            Assert.All(issued.Lines, l => Assert.Contains($"{l.BookingReference} ", text));
            Assert.All(issued.Lines, l => Assert.Contains(l.LineTotal.ToString("N2"), text));
            Assert.All(issued.DivisionSubtotals, s => Assert.Contains($"{s.Name} ", text));
            // Spaces on both sides make the subtotal a whole word, so 400.00 does not match inside
            // 1,400.00.
            Assert.All(issued.DivisionSubtotals, s => Assert.Contains($" {s.Total:N2} ", text));
            Assert.Contains(Sar(issued.Summary.GrandTotal), text);
            Assert.Contains(Sar(issued.Summary.BalanceDue), text);
            // The footer of the last page reads "Page n / n", so with two pages this expects "Page
            // 2 / 2".
            Assert.Contains($"Page {doc.NumberOfPages} / {doc.NumberOfPages}", text);
            Assert.NotNull(issued.QrCodeBase64);
            // Spaces are stripped before comparing because PdfPig may report space letters within
            // the slanted watermark.
            Assert.Equal("DEMODATA–FICTIONAL", slanted.Replace(" ", ""));
            // The QR code is expected to be the one image across all pages.
            Assert.Equal(1, images);
        }

        // The same invoice before issue: no serial yet, so its QR payload must not be drawn.
        var draft = issued with { Summary = issued.Summary with { InvoiceNumber = null!, Reference = "DRF-TEST-0001" } };
        (text, slanted, images, doc) = Read(pdf.Invoice(draft));
        using (doc)
        {
            Assert.Contains("INVOICE (DRAFT)", text);
            Assert.DoesNotContain("TAX INVOICE", text);
            Assert.Equal("DRAFT–NOTATAXINVOICE", slanted.Replace(" ", ""));
            Assert.Contains(draft.Summary.Reference, text);
            Assert.Contains(Sar(draft.Summary.GrandTotal), text);
            // The draft still carries the issued invoice's QrCodeBase64, so zero images shows that
            // the renderer leaves out the QR because the number is missing, not because the QR
            // string is.
            Assert.Equal(0, images);
        }
    }

    [Fact]
    public async Task Receipt_and_statement_show_their_numbers_names_and_totals()
    {
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        var queries = scope.ServiceProvider.GetRequiredService<IPaymentQueries>();
        var pdf = scope.ServiceProvider.GetRequiredService<IPdfDocumentService>();

        var paymentId = await db.Payments.Where(p => p.Allocations.Any()).Select(p => p.Id).FirstAsync();
        var receipt = await queries.GetReceiptAsync(paymentId);
        var (text, _, _, doc) = Read(pdf.Receipt(receipt));
        using (doc)
        {
            // Label text, colon and single space must match the PDF exactly, because the whole
            // phrase is one substring.
            Assert.Contains($"Receipt No.: {receipt.ReceiptNumber}", text);
            Assert.Contains($"Received from: {receipt.CustomerName}", text);
            Assert.Contains($"Amount received: {Sar(receipt.Amount)}", text);
            Assert.All(receipt.Allocations, a => Assert.Contains($"{a.InvoiceNumber} ", text));
            // Allocation amounts are padded by spaces so that, for example, 60.00 is not found
            // inside 460.00.
            Assert.All(receipt.Allocations, a => Assert.Contains($" {a.Amount:N2} ", text));
            Assert.Contains($"Unallocated (on account): {Sar(receipt.Unallocated)}", text);
            Assert.Contains(Sar(receipt.CustomerBalanceAfter), text);
        }

        // The customer of an issued invoice is chosen so that the statement has at least one
        // entry, which is asserted first inside the block.
        var customerId = await db.Invoices.Where(i => i.InvoiceNumber != null).Select(i => i.CorporateCustomerId).FirstAsync();
        // DateTime.Today is the local date, so the statement covers the year up to today on the
        // machine running the test.
        var to = DateOnly.FromDateTime(DateTime.Today);
        var statement = await queries.GetStatementAsync(customerId, to.AddYears(-1), to);
        (text, _, _, doc) = Read(pdf.Statement(statement));
        using (doc)
        {
            Assert.NotEmpty(statement.Entries);
            Assert.Contains(statement.CustomerName, text);
            Assert.Contains($" {statement.OpeningBalance:N2} ", text);
            Assert.All(statement.Entries, e => Assert.Contains($"{e.Reference} ", text));
            // Only a leading space is required, so a balance that is the last word of the text
            // still matches.
            Assert.All(statement.Entries, e => Assert.Contains($" {e.Balance:N2}", text));
            Assert.Contains($" {statement.TotalDebits:N2} ", text);
            Assert.Contains($" {statement.TotalCredits:N2} ", text);
            Assert.Contains($" {statement.ClosingBalance:N2} ", text);
        }
    }
}
