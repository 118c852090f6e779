/* Sign-in, its refusals and lockout, sign-out, access denied and the language switch, each tried
   through the running app as a user would. */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

/// <summary>
/// Every class in the "app" collection shares one AppFactory, so one hosted app and one SQLite
/// file. xUnit runs a collection's tests one at a time, but each test still sees the rows earlier
/// tests left behind. That is why these tests create their own users instead of changing seeded
/// ones.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class AccountTests(AppFactory app)
{
    /// <summary>
    /// The one message expected both for a wrong password and for a deactivated account, so the
    /// page gives the same answer in both cases.
    /// </summary>
    private const string Invalid = "Invalid e-mail or password.";

    /// <summary>
    /// Posts the login form like SignInAsync does, but returns the HTML of the page it lands on.
    /// The caller can then check for the refusal or lockout text; the client may stay anonymous.
    /// </summary>
    private async Task<string> LoginAsync(HttpClient client, string email, string password)
    {
        using var response = await client.PostFormAsync("/Account/Login", "/Account/Login",
            new() { ["Email"] = email, ["Password"] = password, ["RememberMe"] = "false" });
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task Admin_signs_in_and_out_and_the_sign_in_is_recorded()
    {
        using var client = await app.SignInAsync();
        // A page the seeded admin can open only when signed in, so finding the admin's text shows
        // the sign-in cookie took hold.
        var page = await client.GetStringAsync("/");
        Assert.Contains("System Administrator", page);

        // The field set is empty, but PostFormAsync still adds the antiforgery token read from the
        // home page. The client follows redirects, so RequestUri is the final page reached.
        using var logout = await client.PostFormAsync("/", "/Account/Logout", []);
        Assert.Equal("/Account/Login", logout.RequestMessage!.RequestUri!.AbsolutePath);
        // After sign-out a protected page sends the client back to the login page, which shows the
        // cookie was cleared.
        using var after = await client.GetAsync("/Users");
        Assert.Equal("/Account/Login", after.RequestMessage!.RequestUri!.AbsolutePath);

        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // AnyAsync rather than SingleAsync, because the shared app holds one history row for every
        // admin sign-in made by any test. At least one of them must be a success linked to a user
        // id.
        Assert.True(await db.LoginHistories.AnyAsync(l => l.UserName == AppFactory.AdminEmail && l.Succeeded && l.UserId != null));
    }

    [Fact]
    public async Task Wrong_password_and_inactive_user_are_refused_with_the_generic_message()
    {
        using var admin = await app.SignInAsync();
        // A fresh user, so its failures and deactivation cannot disturb the admin or any other
        // test.
        var (email, id) = await UsersTests.CreateUserAsync(app, admin, "refused");
        using var anonymous = app.CreateClient();

        Assert.Contains(Invalid, await LoginAsync(anonymous, email, "Wrong#Pass2026"));
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // The e-mail is new, so exactly one row exists: the single failed attempt. That row
            // still carries the user's id and a failure reason.
            var row = await db.LoginHistories.SingleAsync(l => l.UserName == email);
            Assert.False(row.Succeeded);
            Assert.Equal(id, row.UserId);
            Assert.Equal("Invalid credentials", row.FailureReason);
        }

        // Deactivated through the Users page's own form. After that even the right password gets
        // only the generic message.
        using var off = await admin.PostFormAsync("/Users", "/Users/SetActive", new() { ["id"] = id, ["active"] = "false" });
        Assert.Contains(Invalid, await LoginAsync(anonymous, email, AppFactory.Password));
        // The refused client holds no sign-in, so the home page redirects it to login.
        using var denied = await anonymous.GetAsync("/");
        Assert.Equal("/Account/Login", denied.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task Repeated_failures_lock_the_account_even_against_the_right_password()
    {
        using var admin = await app.SignInAsync();
        var (email, _) = await UsersTests.CreateUserAsync(app, admin, "locked");
        using var anonymous = app.CreateClient();
        // The loop runs for i = 1..4, making four wrong attempts that each get the generic
        // message. The fifth wrong attempt below is the one expected to lock the account.
        for (var i = 1; i < 5; i++) Assert.Contains(Invalid, await LoginAsync(anonymous, email, "Wrong#Pass2026"));

        const string Locked = "Account locked after repeated failures. Try again in 15 minutes.";
        Assert.Contains(Locked, await LoginAsync(anonymous, email, "Wrong#Pass2026"));
        // Once the account is locked, the correct password is refused too. The admin's Users list
        // then shows the account as locked.
        Assert.Contains(Locked, await LoginAsync(anonymous, email, AppFactory.Password));
        Assert.Contains("Locked", await admin.GetStringAsync("/Users"));
    }

    [Fact]
    public async Task User_without_the_permission_is_sent_to_access_denied()
    {
        using var viewer = await app.SignInAsync("viewer@demo.saudiops.local");
        var nav = await viewer.GetStringAsync("/");
        // The menu leaves out the Users link for a user without that permission; the next request
        // checks the server-side refusal as well.
        Assert.DoesNotContain("href=\"/Users\"", nav);

        using var users = await viewer.GetAsync("/Users");
        Assert.Equal("/Account/AccessDenied", users.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Access denied", await users.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Language_switch_shows_Arabic_right_to_left_binds_dates_and_amounts_and_switches_back()
    {
        using var client = await app.SignInAsync();
        // Sent from the Fleet page with a returnUrl, so the redirect after switching lands back on
        // Fleet.
        using var arabic = await client.PostFormAsync("/Fleet", "/Account/Language", new() { ["culture"] = "ar", ["returnUrl"] = "/Fleet" });
        // Razor's default encoder writes non-Latin characters as numeric entities, so the page is
        // decoded before it is searched for the Arabic text.
        var page = WebUtility.HtmlDecode(await arabic.Content.ReadAsStringAsync());
        Assert.Equal("/Fleet", arabic.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("dir=\"rtl\"", page);
        Assert.Contains("تسجيل الخروج", page);
        Assert.Contains("bootstrap.rtl.min.css", page);
        Assert.Contains("<ul class=\"navbar-nav me-auto flex-wrap\">", page);   // the menu wraps inside the bar, not past its edge

        // A date and an amount posted under ar-SA bind as the invariant values the form sends.
        var plate = "AR" + Random.Shared.Next(100000, 999999);
        // Any existing category will do; only the binding of the other fields is under test.
        int category;
        using (var scope = app.Services.CreateScope())
            category = await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().VehicleCategories.Select(c => c.Id).FirstAsync();
        // The client is still set to Arabic here. The plate is random, so SingleAsync below finds
        // only this vehicle even when the shared database already holds earlier runs' vehicles.
        using var added = await client.PostFormAsync("/Fleet", "/Fleet/CreateVehicle", new()
        {
            ["PlateNumber"] = plate, ["RegistrationNumber"] = plate, ["RegistrationExpiry"] = "2027-03-31",
            ["Make"] = "Toyota", ["Model"] = "Camry", ["Year"] = "2025", ["Color"] = "White",
            ["VehicleCategoryId"] = category.ToString(), ["DailyRateOverride"] = "123.45", ["OdometerKm"] = "10",
            ["IsChauffeurFleet"] = "false",
        });
        // A 200 after the redirect chain means the create went through to a page and not to the
        // error page.
        Assert.Equal(HttpStatusCode.OK, added.StatusCode);
        using (var scope = app.Services.CreateScope())
        {
            var vehicle = await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Vehicles.SingleAsync(v => v.PlateNumber == plate);
            Assert.Equal(new DateOnly(2027, 3, 31), vehicle.RegistrationExpiry);
            Assert.Equal(123.45m, vehicle.DailyRateOverride);
        }

        // Switching back to English restores left-to-right and the English menu text.
        using var english = await client.PostFormAsync("/", "/Account/Language", new() { ["culture"] = "en", ["returnUrl"] = "/" });
        var back = await english.Content.ReadAsStringAsync();
        Assert.Contains("dir=\"ltr\"", back);
        Assert.Contains("Logout", back);
    }
}
