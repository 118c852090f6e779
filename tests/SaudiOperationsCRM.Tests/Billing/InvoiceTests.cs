/* Consolidated invoicing through the Billing pages: preview and generate a draft (and the refusals
   of a second one), cancel a draft, the monthly run, and the submit → reject → approve → issue
   workflow with its ZATCA document, the refused cancel of an issued invoice, notes (refused with a tax
   configuration not yet in effect) and the PDF; resubmission in an enabled ZATCA mode; the overdue sweep
   marks a past-due invoice. */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Billing;

/// <summary>
/// These tests borrow ready-to-bill transactions from the shared database. Each test cancels what
/// it generates or leaves behind invoices that later tests look up.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class InvoiceTests(AppFactory app)
{
    [Fact]
    public async Task Draft_is_previewed_generated_once_and_cancelling_it_returns_its_transactions()
    {
        using var admin = await app.SignInAsync();
        // This returns a customer and a period that have completed, unbilled transactions. The
        // same preview query is checked again after the draft is generated.
        var (customerId, start, end) = await app.ReadyToBillAsync();
        var query = $"/Billing/Generate?customerId={customerId}&periodStart={start:yyyy-MM-dd}&periodEnd={end:yyyy-MM-dd}";
        // The preview offers Generate only when something is billable. A period long past has
        // nothing and shows the empty message instead.
        Assert.Contains("Generate draft", await admin.GetStringAsync(query));
        Assert.Contains("No completed, unbilled transactions", await admin.GetStringAsync(
            $"/Billing/Generate?customerId={customerId}&periodStart=2000-01-01&periodEnd=2000-01-31"));

        // Generating the draft links the period's transactions to it through InvoiceId. The ids
        // are saved now because cancelling clears that link.
        var id = await admin.GenerateDraftAsync(customerId, start, end);
        var transactions = await app.DbAsync(db => db.ServiceTransactions.Where(t => t.InvoiceId == id).Select(t => t.Id).ToListAsync());
        Assert.NotEmpty(transactions);
        // A second draft for the same period is refused. The preview query now finds nothing,
        // because every transaction is tied to the first draft.
        using var second = await admin.PostFormAsync("/Billing", "/Billing/Generate", new()
            { ["customerId"] = $"{customerId}", ["periodStart"] = $"{start:yyyy-MM-dd}", ["periodEnd"] = $"{end:yyyy-MM-dd}" });
        Assert.Contains("already covers this period", await second.Content.ReadAsStringAsync());
        Assert.Contains("No completed, unbilled transactions", await admin.GetStringAsync(query));

        // Cancelling the draft with a reason releases its transactions. Each one goes back to
        // Pending with no InvoiceId, so later tests can bill it again.
        Assert.Contains("ready to bill again", await admin.InvoiceActionAsync(id, "Cancel", new() { ["reason"] = "Wrong period" }));
        var released = await app.DbAsync(db => db.ServiceTransactions.Where(t => transactions.Contains(t.Id)).ToListAsync());
        Assert.All(released, t => Assert.True(t.BillingStatus == BillingStatus.Pending && t.InvoiceId is null));
    }

    [Fact]
    public async Task Monthly_run_generates_a_draft_per_customer_with_ready_to_bill_transactions()
    {
        using var admin = await app.SignInAsync();
        var (customerId, start, _) = await app.ReadyToBillAsync();
        // Only invoices with an id above this maximum count as created by the run. This relies on
        // ids rising, and MaxAsync needs at least one invoice to exist.
        var last = await app.DbAsync(db => db.Invoices.MaxAsync(i => i.Id));
        using var run = await admin.PostFormAsync("/Billing", "/Billing/GenerateMonthly", new() { ["year"] = $"{start.Year}", ["month"] = $"{start.Month}" });
        var drafts = await app.DbAsync(db => db.Invoices.Where(i => i.Id > last).ToListAsync());
        // The run's message has to report exactly as many drafts as appeared. These may include
        // drafts for other customers that have billable work in the same month.
        Assert.Contains($"Monthly run: {drafts.Count} draft invoice(s) generated", await run.Content.ReadAsStringAsync());
        Assert.Contains(drafts, i => i.CorporateCustomerId == customerId && i.Status == InvoiceStatus.Draft && i.PeriodStart == start);
        // Gives the transactions back to the other tests.
        foreach (var draft in drafts) await admin.InvoiceActionAsync(draft.Id, "Cancel", new() { ["reason"] = "Test run" });
    }

    [Fact]
    public async Task Invoice_is_submitted_returned_approved_by_another_user_issued_to_zatca_and_adjusted_by_notes()
    {
        using var admin = await app.SignInAsync();
        // A second user is needed, because approval by the submitter is refused.
        using var approver = await app.SignInAsync(BillingSteps.Approver);
        var (customerId, start, end) = await app.ReadyToBillAsync();
        var id = await admin.GenerateDraftAsync(customerId, start, end);
        Assert.Contains("Submitted for approval.", await admin.InvoiceActionAsync(id, "Submit"));
        // The self-approval is refused and the invoice stays Submitted. That leaves it open for
        // the approver's Reject.
        Assert.Contains("The submitter cannot approve their own invoice.", await admin.InvoiceActionAsync(id, "Approve"));
        // Reject sends the invoice back to draft, which is why it has to be submitted again before
        // Approve.
        Assert.Contains("Invoice returned to draft.", await approver.InvoiceActionAsync(id, "Reject", new() { ["reason"] = "Check the lines" }));
        Assert.Contains("Submitted for approval.", await admin.InvoiceActionAsync(id, "Submit"));
        Assert.Contains("Invoice approved.", await approver.InvoiceActionAsync(id, "Approve"));

        // The admin client changes settings first so that Issue can succeed in the default host.
        // There the ZATCA row below stays NotSubmitted.
        await app.AllowIssuanceWithoutClearanceAsync(admin);
        var issued = await admin.InvoiceActionAsync(id, "Issue");
        // The invoice number is taken from the success message. An empty capture means the issue
        // step failed.
        var number = Regex.Match(issued, @"Invoice (INV-\d{4}-\d+) issued\.").Groups[1].Value;
        Assert.NotEmpty(number);
        Assert.Contains("alt=\"ZATCA QR\" src=\"data:image/png;base64,", issued);

        // SingleAsync expects exactly one ZATCA invoice document for this invoice. Its hash must
        // appear in the /Zatca row for the number.
        var hash = await app.DbAsync(db => db.ZatcaInvoices.Where(z => z.DocumentType == ZatcaDocumentType.Invoice && z.DocumentId == id)
            .Select(z => z.InvoiceHash).SingleAsync());
        // The lazy match runs from the number's cell to the end of that row, and Singleline lets
        // it cross line breaks. HtmlDecode undoes any entity escaping of characters in the hash.
        var row = WebUtility.HtmlDecode(Regex.Match(await admin.GetStringAsync("/Zatca"), $"<td>{number}<div.*?</tr>", RegexOptions.Singleline).Value);
        Assert.Contains(hash!, row);
        Assert.Contains("NotSubmitted", row);
        // The row's XML link gives the document id. The XML must carry the invoice number as its
        // cbc:ID.
        var xml = await admin.GetStringAsync($"/Zatca/Xml/{Regex.Match(row, @"/Zatca/Xml/(\d+)").Groups[1].Value}");
        Assert.Contains($"<cbc:ID>{number}</cbc:ID>", xml);
        // Resubmitting in this host leaves the status at NotSubmitted.
        using var resubmit = await admin.PostFormAsync("/Zatca", "/Zatca/Resubmit", new() { ["documentType"] = "Invoice", ["documentId"] = $"{id}" });
        Assert.Contains("Resubmission result: NotSubmitted.", await resubmit.Content.ReadAsStringAsync());

        // An issued invoice can no longer be cancelled, and the refusal points to a credit note.
        Assert.Contains("issue a credit note instead", await admin.InvoiceActionAsync(id, "Cancel", new() { ["reason"] = "Too late" }));
        // The code is "F" plus nine hex digits from a new Guid, so every run creates a code that
        // no earlier run used.
        var code = $"F{Guid.NewGuid():N}"[..10];
        (await admin.PostFormAsync("/Settings", "/Settings/CreateTax", new() { ["Code"] = code, ["NameEn"] = "Next year", ["NameAr"] = "العام القادم",
            ["Category"] = "S", ["Rate"] = "0.2", ["EffectiveFrom"] = $"{DateTime.Today.AddYears(1):yyyy-MM-dd}", ["IsDefault"] = "false" })).Dispose();
        var future = await app.DbAsync(db => db.TaxConfigurations.Where(t => t.Code == code).Select(t => t.Id).SingleAsync());
        // The new configuration only starts a year from today, so a note that uses it now is
        // refused.
        Assert.Contains($"Tax configuration {code} is not in effect", await approver.InvoiceActionAsync(id, "CreditNote",
            new() { ["reason"] = "Goodwill", ["description"] = "Discount", ["amount"] = "100", ["taxConfigurationId"] = $"{future}" }));
        var before = await app.DbAsync(db => db.Invoices.SingleAsync(i => i.Id == id));
        // With taxConfigurationId left empty the credit note is accepted. Its number starts with
        // CRN-, and the debit note's number starts with DBN-.
        Assert.Contains("Credit note CRN-", await approver.InvoiceActionAsync(id, "CreditNote",
            new() { ["reason"] = "Goodwill", ["description"] = "Discount", ["amount"] = "100", ["taxConfigurationId"] = "" }));
        Assert.Contains("Debit note DBN-", await approver.InvoiceActionAsync(id, "DebitNote",
            new() { ["reason"] = "Extra hours", ["description"] = "Waiting time", ["amount"] = "50", ["taxConfigurationId"] = "" }));
        var after = await app.DbAsync(db => db.Invoices.SingleAsync(i => i.Id == id));
        // The credit of 100 is larger than the debit of 50, whatever tax is added to either. So
        // the credited total must exceed a debited total that is above zero.
        Assert.True(after.CreditedAmount > after.DebitedAmount && after.DebitedAmount > 0m);
        // The invoice was new, so both totals started at zero. For example, a balance of 1000
        // before, 115 credited and 57.50 debited leaves 942.50.
        Assert.Equal(before.BalanceDue - after.CreditedAmount + after.DebitedAmount, after.BalanceDue);

        // Only the first four bytes are checked, which must be the PDF signature.
        Assert.Equal("%PDF"u8.ToArray(), (await admin.GetByteArrayAsync($"/Billing/Pdf/{id}"))[..4]);
    }

    [Fact]
    public async Task Resubmission_in_an_enabled_mode_clears_a_standard_invoice_on_its_chain_hash_and_counts_it_as_cleared()
    {
        // Any Standard invoice row still NotSubmitted will do, whether it was seeded or left by
        // the issue test.
        var row = await app.DbAsync(db => db.ZatcaInvoices.FirstAsync(z => z.DocumentType == ZatcaDocumentType.Invoice
            && z.InvoiceType == ZatcaInvoiceType.Standard && z.Status == ZatcaStatus.NotSubmitted));
        // A second host on the same database, with the integration on.
        using var sandbox = app.WithWebHostBuilder(b => b.UseSetting("Zatca:Mode", "Sandbox"));
        // This client belongs to the sandbox host and signs in on its own. Cookies from the app's
        // clients are not shared with it.
        using var admin = sandbox.CreateClient();
        (await admin.PostFormAsync("/Account/Login", "/Account/Login",
            new() { ["Email"] = AppFactory.AdminEmail, ["Password"] = AppFactory.Password, ["RememberMe"] = "false" })).Dispose();
        // A row without a previous hash takes the chain's one, and is signed with it.
        await app.DbAsync(db => db.ZatcaInvoices.Where(z => z.Id == row.Id).ExecuteUpdateAsync(s => s.SetProperty(z => z.PreviousInvoiceHash, "")));
        // This reads the number on a dashboard tile by its label. int.Parse throws if the label is
        // missing.
        static int Count(string page, string label) =>
            int.Parse(Regex.Match(page, $"<div class=\"label\">{label}</div><div class=\"value[^\"]*\">(\\d+)<").Groups[1].Value);
        var before = await admin.GetStringAsync("/Zatca");

        using var resubmit = await admin.PostFormAsync("/Zatca", "/Zatca/Resubmit", new() { ["documentType"] = "Invoice", ["documentId"] = $"{row.DocumentId}" });
        var after = await resubmit.Content.ReadAsStringAsync();
        Assert.Contains("Resubmission result: Cleared.", after);
        // Cleared goes up by exactly one and Reported stays the same. So the standard invoice went
        // through clearance, not reporting.
        Assert.Equal(Count(before, "Cleared") + 1, Count(after, "Cleared"));
        Assert.Equal(Count(before, "Reported"), Count(after, "Reported"));
        var done = await app.DbAsync(db => db.ZatcaInvoices.Include(z => z.Submissions).SingleAsync(z => z.Id == row.Id));
        // This resubmission produced exactly one submission, a clearance.
        Assert.Equal(ZatcaSubmissionKind.Clearance, Assert.Single(done.Submissions).Kind);
        Assert.NotEmpty(done.PreviousInvoiceHash);
        // The hash the row took must also be the one embedded in its signed XML.
        Assert.Contains($">{done.PreviousInvoiceHash}</cbc:EmbeddedDocumentBinaryObject>", done.XmlContent);
    }

    [Fact]
    public async Task Overdue_sweep_marks_an_issued_invoice_past_its_due_date_in_the_jobs_name()
    {
        // An issued invoice with a balance, its due date moved into the past.
        var id = await app.DbAsync(db => db.Invoices.Where(i => i.Status == InvoiceStatus.Overdue && i.BalanceDue > 0).Select(i => i.Id).FirstAsync());
        // The invoice is moved back to Issued with a due date three days ago, so it becomes
        // overdue again.
        await app.DbAsync(db => db.Invoices.Where(i => i.Id == id).ExecuteUpdateAsync(s => s
            .SetProperty(i => i.Status, InvoiceStatus.Issued).SetProperty(i => i.DueDate, DateOnly.FromDateTime(DateTime.Today).AddDays(-3))));

        // The sweep is found among the hosted services and called directly. This way the test
        // doesn't depend on when the service would run by itself.
        await app.Services.GetServices<IHostedService>().OfType<OverdueInvoiceSweep>().Single().SweepAsync(CancellationToken.None);
        var invoice = await app.DbAsync(db => db.Invoices.SingleAsync(i => i.Id == id));
        Assert.Equal(InvoiceStatus.Overdue, invoice.Status);
        // UpdatedBy is stamped with the job's name, not a user's.
        Assert.Equal(OverdueInvoiceSweep.JobName, invoice.UpdatedBy);
    }
}
