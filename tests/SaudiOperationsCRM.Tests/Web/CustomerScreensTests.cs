/* The customer screens through the app: the filtered list, registration (and its validation message),
   the profile lifecycle from contact to suspension, documents up and down, and the statement window. */
using System.Net;
using System.Text.RegularExpressions;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

[Collection(AppCollection.Name)]
public sealed partial class CustomerScreensTests(AppFactory app)
{
    /// <summary>
    /// Relies on the seeded demo customers: the search term matches one seeded name and not
    /// another.
    /// </summary>
    [Fact]
    public async Task Customer_list_filters_by_search_and_by_status()
    {
        using var client = await app.SignInAsync();
        var search = await client.GetStringAsync("/Customers?Search=Najd");
        Assert.Contains("Najd Horizon", search);
        Assert.DoesNotContain("Al-Noor", search);

        var prospects = await client.GetStringAsync("/Customers?Status=Prospect");
        // Reads the badge text of every status cell in the table. NotEmpty guards the All check,
        // which would pass on an empty list.
        var statuses = StatusBadge().Matches(prospects).Select(m => m.Groups[1].Value).ToList();
        Assert.NotEmpty(statuses);
        Assert.All(statuses, s => Assert.Equal("Prospect", s));
    }

    [Fact]
    public async Task Registering_without_a_name_shows_the_message_and_a_valid_one_opens_its_details()
    {
        using var client = await app.SignInAsync();
        // An empty name does not redirect: the form comes back with status 200. Its message shows
        // apostrophes as &#x27; because Razor encodes them.
        var refused = await Register(client, "");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("&#x27;Name En&#x27; must not be empty.", await refused.Content.ReadAsStringAsync());

        // A valid registration redirects to the new customer's Details page, which carries the
        // confirmation message.
        var page = await (await Register(client, "Registered Trading")).Content.ReadAsStringAsync();
        Assert.Contains("Customer registered.", page);
        Assert.Contains("Registered Trading", page);
    }

    [Fact]
    public async Task Customer_lifecycle_adds_contact_address_contract_limit_and_note_then_activates_and_suspends()
    {
        using var client = await app.SignInAsync();
        // The client followed the redirect, so the final path is the Details page, and its last
        // segment is the new customer's id.
        var details = (await Register(client, "Lifecycle Trading")).RequestMessage!.RequestUri!.AbsolutePath;
        var id = details.Split('/')[^1];
        // Each action reads a fresh antiforgery token from the Details page, posts to
        // /Customers/{action}/{id} and returns the page it lands on.
        async Task<string> Post(string action, Dictionary<string, string> fields) =>
            await (await client.PostFormAsync(details, $"/Customers/{action}/{id}", fields)).Content.ReadAsStringAsync();

        // Activation is refused while the customer has no contact. The steps below add one first,
        // so the second Activate succeeds.
        Assert.Contains("Add a contact before activating the customer.", await Post("Activate", []));
        await Post("AddContact", new() { ["Name"] = "Huda Contact", ["JobTitle"] = "CFO", ["Email"] = "huda@example.sa",
            ["Mobile"] = "+966512345670", ["IsPrimary"] = "true", ["IsBilling"] = "false" });
        await Post("AddAddress", new() { ["Type"] = "NationalAddress", ["BuildingNumber"] = "1234", ["Street"] = "Olaya Street",
            ["District"] = "Al Olaya", ["City"] = "Riyadh", ["PostalCode"] = "12244", ["IsDefault"] = "true" });
        await Post("AddContract", new() { ["ContractNumber"] = $"K-{id}", ["StartDate"] = "2026-01-01", ["EndDate"] = "2026-12-31",
            ["DiscountPercent"] = "5", ["Terms"] = "Net 30" });
        // The limit of 75000 is later expected on the page in its formatted form, 75,000.00.
        await Post("SetCreditLimit", new() { ["Amount"] = "75000", ["EffectiveFrom"] = "2026-01-01", ["Reason"] = "Annual review" });
        await Post("AddNote", new() { ["text"] = "Met the finance team." });
        Assert.Contains("Customer activated.", await Post("Activate", []));
        var page = await Post("Suspend", new() { ["reason"] = "Cheque returned" });

        Assert.Contains("Customer suspended.", page);
        // The suspended customer's Details page still lists every record added above, together
        // with the suspension reason.
        foreach (var text in new[] { "Huda Contact", "Olaya Street", $"K-{id}", "75,000.00", "Met the finance team.", "Cheque returned" })
            Assert.Contains(text, page);
        // TitleStatus reads the badge inside the heading, so it checks the customer's own status
        // and not a badge in a table.
        Assert.Equal("Suspended", TitleStatus().Match(page).Groups[1].Value);
    }

    [Fact]
    public async Task Uploaded_document_downloads_back_byte_for_byte()
    {
        using var client = await app.SignInAsync();
        var details = (await Register(client, "Document Trading")).RequestMessage!.RequestUri!.AbsolutePath;
        // Byte i is i*7 truncated to a byte; for example i = 37 gives 259, which becomes 3. The
        // pattern is not uniform, so a cut or reordered download fails the comparison.
        var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        var file = new ByteArrayContent(bytes) { Headers = { ContentType = new("application/pdf") } };
        // Built by hand because PostFormAsync sends only URL-encoded fields. The token therefore
        // has to be read from the Details page here.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(Token().Match(await client.GetStringAsync(details)).Groups[1].Value), "__RequestVerificationToken" },
            { new StringContent("CR"), "category" },
            { new StringContent("2027-06-30"), "expiry" },
            { file, "file", "cr-copy.pdf" },
        };
        // The upload path comes from the Details path, so /Customers/Details/42 becomes
        // /Customers/Upload/42.
        var page = await (await client.PostAsync(details.Replace("Details", "Upload"), form)).Content.ReadAsStringAsync();
        Assert.Contains("Document uploaded.", page);

        // Query separators in the rendered href are encoded as &amp;. They are decoded so the GET
        // sends the real query string.
        var link = DocumentLink().Match(page).Groups[1].Value.Replace("&amp;", "&");
        Assert.Equal(bytes, await client.GetByteArrayAsync(link));
    }

    [Fact]
    public async Task Details_show_the_statement_for_the_chosen_window()
    {
        using var client = await app.SignInAsync();
        // The window spans the previous and the current year. The test expects seeded invoices for
        // customer 1 to fall inside it.
        var year = DateTime.UtcNow.Year;
        var page = await client.GetStringAsync($"/Customers/Details/1?from={year - 1}-01-01&to={year}-12-31");
        // The filter form echoes the chosen window, and the statement PDF link carries the same
        // window.
        Assert.Contains($"name=\"from\" value=\"{year - 1}-01-01\"", page);
        Assert.Contains($"name=\"to\" value=\"{year}-12-31\"", page);
        Assert.Contains($"/Payments/StatementPdf?customerId=1&amp;from={year - 1}-01-01&amp;to={year}-12-31", page);
        Assert.Contains("<td>CustomerInvoice</td>", page);

        // A window with no activity still shows the opening balance row but no invoice rows.
        var empty = await client.GetStringAsync("/Customers/Details/1?from=2000-01-01&to=2000-01-31");
        Assert.Contains("Opening balance", empty);
        Assert.DoesNotContain("<td>CustomerInvoice</td>", empty);
    }

    private static Task<HttpResponseMessage> Register(HttpClient client, string name)
    {
        // NextInt64 leaves out its upper bound, so this is always a ten-digit number. The VAT
        // number wraps it as "3" + digits + "0003", giving 15 digits: 1234567890 becomes
        // 312345678900003.
        var digits = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString();
        return client.PostFormAsync("/Customers/Create", "/Customers/Create", new()
        {
            ["NameEn"] = name, ["NameAr"] = "شركة تجريبية", ["CrNumber"] = digits, ["VatNumber"] = $"3{digits}0003",
            ["Category"] = "Corporate", ["PaymentTermsDays"] = "30", ["PricingMode"] = "TaxExclusive",
        });
    }

    /// <summary>
    /// Anchored on &lt;td&gt;, so only badges inside table cells count as row statuses.
    /// </summary>
    [GeneratedRegex("<td><span class=\"badge text-bg-\\w+\">(\\w+)</span>")]
    private static partial Regex StatusBadge();

    [GeneratedRegex("<h1>[^<]*<span class=\"badge text-bg-\\w+\">(\\w+)</span>")]
    private static partial Regex TitleStatus();

    /// <summary>
    /// The same pattern HttpClientForms uses, needed here because the multipart upload is assembled
    /// by hand.
    /// </summary>
    [GeneratedRegex("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"")]
    private static partial Regex Token();

    /// <summary>
    /// Captures the path and query of the first document download link on the page.
    /// </summary>
    [GeneratedRegex("href=\"(/Customers/Document/[^\"]+)\"")]
    private static partial Regex DocumentLink();
}
