/* The program's start: the web host comes up and answers an HTTP request. */
using Microsoft.AspNetCore.Mvc.Testing;

namespace SaudiOperationsCRM.Tests.Web;

public sealed class HostTests
{
    [Fact]
    public async Task Host_starts_and_answers_a_request()
    {
        await using var factory = new WebApplicationFactory<Program>();
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/");

        Assert.NotNull(response);
    }
}
