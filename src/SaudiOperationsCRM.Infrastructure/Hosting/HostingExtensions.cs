/*
 * Registers the permission-based authorization services and runs the startup database work.
 * InitializeDatabaseAsync opens its own service scope, optionally applies pending migrations and
 * then optionally seeds. Migration comes first, so when both switches are on the seeder works
 * against the migrated schema. Both switches are read from the configuration passed in.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Infrastructure.Persistence.Seed;

namespace SaudiOperationsCRM.Infrastructure.Hosting;

/// <summary>
/// Small startup wiring for the host: <see cref="AddPermissionAuthorization"/> registers the
/// dynamic permission policies and <see cref="InitializeDatabaseAsync"/> owns the startup
/// database work (optional migration and seeding).
/// </summary>
public static class HostingExtensions
{
    /// <summary>
    /// The permission policies are produced dynamically by the
    /// <see cref="PermissionPolicyProvider"/> and evaluated by <see cref="PermissionHandler"/>,
    /// so they live in this provider/handler pair rather than being hard-coded
    /// <c>AddAuthorization(o => o.AddPolicy(...))</c> calls.
    /// </summary>
    public static IServiceCollection AddPermissionAuthorization(this IServiceCollection services)
    {
        // As singletons, the provider and handler live for the whole app and must not capture
        // scoped services such as the DbContext.
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
        return services;
    }

    /// <summary>
    /// Optionally applies pending EF migrations on startup (off by default — a deployment
    /// choice) and seeds the administrator/reference data (on by default).
    /// </summary>
    public static async Task InitializeDatabaseAsync(
        this IServiceProvider services,
        IConfiguration configuration,
        CancellationToken ct = default)
    {
        // The DbContext and seeder come from this scope and are disposed when the method returns.
        // The root provider is only used to create the scope.
        using var scope = services.CreateScope();
        var log = scope.ServiceProvider.GetRequiredService<ILoggerFactory>()
            .CreateLogger("DatabaseInitializer");

        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();

        // Migration is an operationally significant change, so it is gated behind an
        // explicit switch (Database:MigrateOnStartup).
        if (configuration.GetValue("Database:MigrateOnStartup", false))
        {
            // The list is built once, so the count and the names that are logged come from the
            // same list.
            var pending = (await db.Database.GetPendingMigrationsAsync(ct)).ToList();
            // When nothing is pending, both MigrateAsync and the log line are skipped.
            if (pending.Count > 0)
            {
                log.LogInformation("Applying {Count} migration(s) to {Database}: {Migrations}",
                    pending.Count, db.Database.GetDbConnection().Database, pending);
                await db.Database.MigrateAsync(ct);
            }
        }

        // This defaults to true, so the seeder runs on every start unless the key is set to false.
        if (configuration.GetValue("Database:SeedOnStartup", true))
        {
            var seeder = scope.ServiceProvider.GetRequiredService<DatabaseSeeder>();
            await seeder.SeedAsync(ct);
        }
    }
}
