/* The program's start: the web host comes up on its seeded database, sends anonymous users to the
   sign-in page and serves the signed-in layout. */
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

[Collection(AppCollection.Name)]
public sealed class HostTests(AppFactory app)
{
    [Fact]
    public async Task Anonymous_user_is_sent_to_sign_in_and_admin_reaches_the_dashboard()
    {
        using var anonymous = app.CreateClient();
        var login = await anonymous.GetAsync("/");
        Assert.Equal("/Account/Login", login.RequestMessage!.RequestUri!.AbsolutePath);

        using var client = await app.SignInAsync();
        var dashboard = await client.GetAsync("/");
        Assert.Equal(System.Net.HttpStatusCode.OK, dashboard.StatusCode);
        Assert.Contains("Logout", await dashboard.Content.ReadAsStringAsync());
    }
}
