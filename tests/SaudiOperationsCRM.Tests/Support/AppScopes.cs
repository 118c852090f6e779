/* Runs test work in a fresh service scope of a hosted app, acting either as a seeded user (principal
   built by the app's own claims factory, as sign-in builds it) or as a named background job, and
   registers a customer of the test's own through the customer service. */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Services;

namespace SaudiOperationsCRM.Tests.Support;

public static class AppScopes
{
    public static async Task<T> AsUserAsync<T>(this IServiceProvider services, string email, Func<IServiceProvider, Task<T>> work)
    {
        using var scope = services.CreateScope();
        var sp = scope.ServiceProvider;
        var user = await sp.GetRequiredService<UserManager<ApplicationUser>>().FindByEmailAsync(email)
            ?? throw new InvalidOperationException($"No user {email}.");
        var accessor = sp.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext
        {
            User = await sp.GetRequiredService<IUserClaimsPrincipalFactory<ApplicationUser>>().CreateAsync(user),
            RequestServices = sp,
        };
        try { return await work(sp); }
        finally { accessor.HttpContext = null; }
    }

    public static async Task<T> AsJobAsync<T>(this IServiceProvider services, string userName, Func<IServiceProvider, Task<T>> work)
    {
        using var scope = services.CreateScope();
        using var job = BackgroundUserContext.RunAs(userName);
        return await work(scope.ServiceProvider);
    }

    /// <summary>Registers a prospect customer with a fresh CR and VAT number and returns its id.</summary>
    public static Task<int> RegisterCustomerAsync(this IServiceProvider sp, string name)
    {
        var digits = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString();
        return sp.GetRequiredService<ICustomerService>().RegisterAsync(new RegisterCustomerRequest(
            name, name, digits, $"3{digits}0003", CustomerCategory.Corporate, 30, PricingMode.TaxExclusive,
            null, null, null, null));
    }
}
