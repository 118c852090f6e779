/* Hosts the web app for the tests over its own SQLite file and upload folder, seeded once with a
   small demo dataset, and signs clients in through the login form as a user would. */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace SaudiOperationsCRM.Tests.Support;

public sealed partial class AppFactory : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@saudiops.local";
    public const string Password = "Admin#Demo2026";

    public string Folder { get; } = Directory.CreateTempSubdirectory("crm-tests-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(Folder, "crm.db")}",
            ["Seed:DemoBookingsPerDivision"] = "12",
            ["Storage:RootPath"] = Path.Combine(Folder, "uploads"),
            ["Smtp:Host"] = "",
            ["RateLimiting:LoginPermitLimit"] = "1000",   // the tests sign in far more often than 10 times a minute
        }));
    }

    /// <summary>A client signed in through Account/Login; it keeps cookies and follows redirects.</summary>
    public async Task<HttpClient> SignInAsync(string email = AdminEmail, string password = Password)
    {
        var client = CreateClient();
        using var response = await client.PostFormAsync("/Account/Login", "/Account/Login",
            new() { ["Email"] = email, ["Password"] = password, ["RememberMe"] = "false" });
        return client;
    }
}

public static partial class HttpClientForms
{
    /// <summary>Reads the antiforgery token from the page at <paramref name="pageUrl"/> and posts
    /// the fields with it to <paramref name="actionUrl"/>, as the page's form would.</summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string pageUrl, string actionUrl,
        Dictionary<string, string> fields)
    {
        var page = await client.GetStringAsync(pageUrl);
        fields["__RequestVerificationToken"] = Token().Match(page).Groups[1].Value;
        return await client.PostAsync(actionUrl, new FormUrlEncodedContent(fields));
    }

    [GeneratedRegex("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"")]
    private static partial Regex Token();
}

[CollectionDefinition(Name)]
public sealed class AppCollection : ICollectionFixture<AppFactory>
{
    public const string Name = "app";
}
