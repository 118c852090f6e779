/* Steps the billing tests share: finds an active customer and month with ready-to-bill
   transactions in the test database, generates a draft and posts the Billing workflow buttons as an
   office would through the Billing pages. */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Tests.Support;

public static class BillingSteps
{
    /// <summary>The seeded finance manager: holds Billing.Approve, so approves what admin submits.</summary>
    public const string Approver = "finance.manager@demo.saudiops.local";

    /// <summary>Runs <paramref name="query"/> against the app's own database.</summary>
    public static async Task<T> DbAsync<T>(this AppFactory app, Func<IApplicationDbContext, Task<T>> query)
    {
        using var scope = app.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<IApplicationDbContext>());
    }

    /// <summary>An active customer and calendar month holding active, unbilled transactions.</summary>
    public static async Task<(int CustomerId, DateOnly Start, DateOnly End)> ReadyToBillAsync(this AppFactory app)
    {
        var rows = await app.DbAsync(db => db.ServiceTransactions
            .Where(t => t.Status == TransactionStatus.Active && t.BillingStatus == BillingStatus.Pending && t.InvoiceId == null
                        && t.CorporateCustomer!.Status == CustomerStatus.Active)
            .Select(t => new { t.CorporateCustomerId, t.ServiceDate }).ToListAsync());
        var (customerId, year, month) = rows.Select(r => (r.CorporateCustomerId, r.ServiceDate.Year, r.ServiceDate.Month)).First();
        var start = new DateOnly(year, month, 1);
        return (customerId, start, start.AddMonths(1).AddDays(-1));
    }

    /// <summary>Generates a draft from the Generate page and returns its id (the Details page it lands on).</summary>
    public static async Task<int> GenerateDraftAsync(this HttpClient admin, int customerId, DateOnly start, DateOnly end)
    {
        using var response = await admin.PostFormAsync("/Billing", "/Billing/Generate", new()
            { ["customerId"] = $"{customerId}", ["periodStart"] = $"{start:yyyy-MM-dd}", ["periodEnd"] = $"{end:yyyy-MM-dd}", ["notes"] = "test" });
        return int.Parse(response.RequestMessage!.RequestUri!.Segments[^1]);
    }

    /// <summary>Posts one workflow button of the invoice's Details page and returns the page it lands on.</summary>
    public static async Task<string> InvoiceActionAsync(this HttpClient client, int id, string action, Dictionary<string, string>? fields = null)
    {
        using var response = await client.PostFormAsync($"/Billing/Details/{id}", $"/Billing/{action}/{id}", fields ?? new());
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>Lets standard invoices be issued while ZATCA is disabled, through the Settings form.</summary>
    public static async Task AllowIssuanceWithoutClearanceAsync(this AppFactory app, HttpClient admin)
    {
        var id = await app.DbAsync(db => db.ApplicationSettings.Where(s => s.Key == "AllowIssuanceWithoutClearance").Select(s => s.Id).SingleAsync());
        (await admin.PostFormAsync("/Settings", "/Settings/Update", new() { ["id"] = $"{id}", ["value"] = "true" })).Dispose();
    }
}
