/* Receivables through the Payments pages: a payment against one open invoice (and the refusal of
   one above its balance), a payment on account, the receipt and its PDF, the statement PDF, aging
   and a ledger adjustment. */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Billing;

/// <summary>
/// Payments recorded here stay in the shared database and lower the balances that other tests read.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class PaymentTests(AppFactory app)
{
    [Fact]
    public async Task Payment_settles_one_open_invoice_or_stays_on_account_and_shows_on_receipt_statement_and_aging()
    {
        using var admin = await app.SignInAsync();
        // Picks the lowest-id invoice that is still payable and has a balance above 200. That
        // leaves room for a 100 payment that only partly settles it.
        var invoice = await app.DbAsync(db => db.Invoices.OrderBy(i => i.Id).FirstAsync(i => i.BalanceDue > 200m
            && (i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.PartiallyPaid || i.Status == InvoiceStatus.Overdue)));
        var id = invoice.Id;
        var record = $"/Payments/Record?customerId={invoice.CorporateCustomerId}";
        // The record page offers this invoice as an allocation choice.
        Assert.Contains($"name=\"invoiceId\" value=\"{id}\"", await admin.GetStringAsync(record));
        // Builds the payment form. InvariantCulture keeps "." as the decimal point, and an empty
        // invoiceId records the payment on account.
        Dictionary<string, string> Pay(decimal amount, string invoiceId) => new()
        {
            ["customerId"] = $"{invoice.CorporateCustomerId}", ["paymentDate"] = $"{DateTime.UtcNow:yyyy-MM-dd}", ["method"] = "BankTransfer",
            ["amount"] = amount.ToString(CultureInfo.InvariantCulture), ["reference"] = "TRF-1", ["bankName"] = "SNB", ["notes"] = "", ["invoiceId"] = invoiceId,
        };

        // One above the balance is refused. Nothing is recorded, so the check below still starts
        // from the original balance.
        using var over = await admin.PostFormAsync(record, "/Payments/Record", Pay(invoice.BalanceDue + 1m, $"{id}"));
        Assert.Contains("exceeds the balance due", await over.Content.ReadAsStringAsync());

        using var paid = await admin.PostFormAsync(record, "/Payments/Record", Pay(100m, $"{id}"));
        var receipt = await paid.Content.ReadAsStringAsync();
        Assert.Contains("Payment recorded. Receipt RCT-", receipt);
        Assert.Contains($"<td>{invoice.InvoiceNumber}</td><td class=\"num\">100.00</td>", receipt);
        // The balance due drops by exactly the 100 paid.
        Assert.Equal(invoice.BalanceDue - 100m, await app.DbAsync(db => db.Invoices.Where(i => i.Id == id).Select(i => i.BalanceDue).SingleAsync()));
        // After the redirect, the final URL's last segment is the receipt's id, which the PDF
        // route takes.
        Assert.Equal("%PDF"u8.ToArray(), (await admin.GetByteArrayAsync($"/Payments/ReceiptPdf/{paid.RequestMessage!.RequestUri!.Segments[^1]}"))[..4]);

        using var onAccount = await admin.PostFormAsync(record, "/Payments/Record", Pay(50m, ""));
        // With no invoice chosen, none of the 50 is allocated, and the page shows this as 0.00 /
        // 50.00.
        Assert.Contains("0.00 / 50.00", await onAccount.Content.ReadAsStringAsync());

        Assert.Equal("%PDF"u8.ToArray(), (await admin.GetByteArrayAsync(
            $"/Payments/StatementPdf?customerId={invoice.CorporateCustomerId}&from={invoice.PeriodStart:yyyy-MM-dd}&to={DateTime.UtcNow:yyyy-MM-dd}"))[..4]);
        // Aging has to list this customer with a link to its details.
        Assert.Contains($"/Customers/Details/{invoice.CorporateCustomerId}\"", await admin.GetStringAsync("/Payments/Aging"));

        using var adjust = await admin.PostFormAsync("/Payments", "/Payments/Adjust", new()
            { ["customerId"] = $"{invoice.CorporateCustomerId}", ["isCredit"] = "true", ["amount"] = "25", ["reason"] = "Rounding" });
        Assert.Contains("Ledger adjustment posted.", await adjust.Content.ReadAsStringAsync());
        // The adjustment is the newest ledger entry for the customer, a credit of 25 with no
        // debit.
        var entry = await app.DbAsync(db => db.CustomerLedgers.Where(e => e.CorporateCustomerId == invoice.CorporateCustomerId).OrderBy(e => e.Id).LastAsync());
        Assert.Equal((0m, 25m), (entry.Debit, entry.Credit));
    }
}
