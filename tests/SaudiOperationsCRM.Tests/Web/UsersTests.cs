/* Users & Permissions through the app: create a user, change the role, deactivate and activate it with
   the row's own form, toggle a cell of the permission matrix; a refused change comes back to the page,
   a fault reaches the error page. */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

[Collection(AppCollection.Name)]
public sealed class UsersTests(AppFactory app)
{
    /// <summary>Creates a Customer Support user through Users/Create and returns its e-mail and id.</summary>
    internal static async Task<(string Email, string Id)> CreateUserAsync(AppFactory app, HttpClient admin, string prefix)
    {
        // A Guid in the address makes each call create a distinct user, even in the shared
        // database.
        var email = $"{prefix}.{Guid.NewGuid():N}@test.local";
        using var created = await admin.PostFormAsync("/Users", "/Users/Create", new()
        { ["email"] = email, ["fullName"] = "Test " + prefix, ["role"] = "Customer Support", ["password"] = AppFactory.Password });
        // The assertion is made before the lookup below, so a refused create fails here and not on
        // a null user.
        Assert.Contains("User created.", await created.Content.ReadAsStringAsync());
        using var scope = app.Services.CreateScope();
        // Looked up in a scope of its own, because the id is assigned when the user is created.
        var user = await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByEmailAsync(email);
        return (email, user!.Id);
    }

    /// <summary>
    /// A new scope for every read, so each query reads the database afresh instead of the entities
    /// an earlier read already tracked.
    /// </summary>
    private async Task<T> Query<T>(Func<ApplicationDbContext, UserManager<ApplicationUser>, Task<T>> read)
    {
        using var scope = app.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>(),
            scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>());
    }

    [Fact]
    public async Task Admin_creates_a_user_changes_the_role_and_deactivates_and_activates_it()
    {
        using var admin = await app.SignInAsync();
        var (email, id) = await CreateUserAsync(app, admin, "managed");
        Assert.Contains(email, await admin.GetStringAsync("/Users"));

        using var role = await admin.PostFormAsync("/Users", "/Users/SetRole", new() { ["id"] = id, ["role"] = "Accountant" });
        Assert.Contains("Role updated.", await role.Content.ReadAsStringAsync());
        // Exactly one role is left, so SetRole replaces the user's role rather than adding a
        // second one.
        Assert.Equal(["Accountant"], await Query(async (_, users) => await users.GetRolesAsync((await users.FindByIdAsync(id))!)));

        // Posts the row's Deactivate / Activate form with the value the page renders.
        async Task<string> Toggle()
        {
            // Reads the hidden "active" value that the row's form places after its id input.
            // Posting that value reproduces the row's own button.
            var active = Regex.Match(await admin.GetStringAsync("/Users"), $"value=\"{id}\" /><input type=\"hidden\" name=\"active\" value=\"(\\w*)\"");
            using var response = await admin.PostFormAsync("/Users", "/Users/SetActive", new() { ["id"] = id, ["active"] = active.Groups[1].Value });
            return await response.Content.ReadAsStringAsync();
        }
        Assert.Contains("User deactivated.", await Toggle());
        Assert.False(await Query((db, _) => db.Users.Where(u => u.Id == id).Select(u => u.IsActive).SingleAsync()));
        Assert.Contains("User activated.", await Toggle());
        // The reactivated user can sign in with the shared test password, and the home page shows
        // its full name.
        using var user = await app.SignInAsync(email);
        Assert.Contains("Test managed", await user.GetStringAsync("/"));
    }

    [Fact]
    public async Task Toggling_a_matrix_cell_answers_ok_and_stores_the_grant_and_Super_Admin_is_refused()
    {
        using var admin = await app.SignInAsync();
        var page = await admin.GetStringAsync("/Users");
        Assert.Contains("data-role=\"Customer Support\" data-permission=\"Reports.View\"", page);

        // True only when a RolePermission row links Reports.View to the Customer Support role.
        Task<bool> Granted() => Query((db, _) => db.RolePermissions.AnyAsync(rp =>
            rp.Permission.Code == "Reports.View" && db.Roles.Any(r => r.Id == rp.RoleId && r.Name == "Customer Support")));
        // Grants and then revokes the permission, so the test ends with the grant removed. The
        // stored state is checked after each post.
        foreach (var grant in new[] { true, false })
        {
            using var response = await admin.PostFormAsync("/Users", "/Users/SetPermission", new()
            { ["role"] = "Customer Support", ["permission"] = "Reports.View", ["grant"] = grant.ToString().ToLowerInvariant() });
            // The matrix endpoint answers with a JSON object whose "ok" flag must be true.
            Assert.True((await response.Content.ReadFromJsonAsync<Dictionary<string, bool>>())!["ok"]);
            Assert.Equal(grant, await Granted());
        }

        // The header stays on this client for every later request it makes. With it, the refused
        // change comes back as a 422 carrying the message.
        admin.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");   // as the matrix script posts
        using var refused = await admin.PostFormAsync("/Users", "/Users/SetPermission", new()
        { ["role"] = "Super Admin", ["permission"] = "Reports.View", ["grant"] = "false" });
        Assert.Equal(HttpStatusCode.UnprocessableEntity, refused.StatusCode);
        Assert.Contains("Super Admin always has every permission.", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_refused_change_returns_to_the_page_with_its_message_and_a_fault_reaches_the_error_page()
    {
        using var admin = await app.SignInAsync();
        // A too-short password is refused, and the client lands back on /Users with a danger
        // alert.
        using var weak = await admin.PostFormAsync("/Users", "/Users/Create", new()
        { ["email"] = "weak@test.local", ["fullName"] = "Weak", ["role"] = "Accountant", ["password"] = "short" });
        Assert.Equal("/Users", weak.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("alert-danger", await weak.Content.ReadAsStringAsync());
        // The refusal leaves no user behind.
        Assert.Null(await Query((_, users) => users.FindByEmailAsync("weak@test.local")));

        // Only an e-mail is posted. The test expects the error page with a 500 for this case, not
        // the inline refusal.
        using var fault = await admin.PostFormAsync("/Users", "/Users/Create", new() { ["email"] = "norole@test.local" });
        Assert.Equal(HttpStatusCode.InternalServerError, fault.StatusCode);
        Assert.Contains("An unexpected error occurred.", await fault.Content.ReadAsStringAsync());

        // Posted without the antiforgery token, so the request is refused with a 400.
        using var forged = await admin.PostAsync("/Users/SetPermission", new FormUrlEncodedContent(new Dictionary<string, string>
        { ["role"] = "Customer Support", ["permission"] = "Reports.View", ["grant"] = "true" }));
        Assert.Equal(HttpStatusCode.BadRequest, forged.StatusCode);
    }
}
