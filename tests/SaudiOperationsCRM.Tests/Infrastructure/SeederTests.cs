/* The startup database work on an empty SQLite database without demo data: the schema is created,
   the seeder runs to its end, and running it again adds no second copy of any reference row. */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Infrastructure.Persistence;

namespace SaudiOperationsCRM.Tests.Infrastructure;

/// <summary>
/// This test builds its own host rather than using the shared collection, so it starts from a
/// database of its own.
/// </summary>
public sealed class SeederTests
{
    private sealed class EmptyDatabaseHost : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Each host gets a new temporary folder that holds both the SQLite file and the uploads.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-seed-").FullName;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment("Development");
            // The overrides point the database at the temporary file, turn demo data off and leave
            // the SMTP host empty.
            builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(_folder, "seed.db")}",
                ["Seed:DemoData"] = "false",
                ["Storage:RootPath"] = Path.Combine(_folder, "uploads"),
                ["Smtp:Host"] = "",
            }));
        }
    }

    private static async Task<int[]> CountReferenceRowsAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        return
        [
            await db.Permissions.CountAsync(), await db.Roles.CountAsync(), await db.RolePermissions.CountAsync(),
            await db.TaxConfigurations.CountAsync(), await db.CurrencyConfigurations.CountAsync(),
            await db.BusinessDivisions.CountAsync(), await db.ApplicationSettings.CountAsync(),
            await db.Airlines.CountAsync(), await db.Users.CountAsync(), await db.CorporateCustomers.CountAsync(),
        ];
    }

    [Fact]
    public async Task Seeding_an_empty_database_completes_and_a_second_run_duplicates_nothing()
    {
        await using var host = new EmptyDatabaseHost();
        // Reading Services starts the host, and starting it runs the schema creation and the
        // seeder once.
        var services = host.Services; // starting the host creates the schema and seeds once

        var first = await CountReferenceRowsAsync(services);
        // The expected role-permission count is the total length of all default permission arrays.
        var rolePermissions = Roles.DefaultPermissions.Values.Sum(p => p.Length);
        // Positions follow CountReferenceRowsAsync: permissions, roles, role permissions, 3 tax, 1
        // currency, 4 divisions, 8 settings, 5 airlines, 1 user and, with demo data off, 0
        // customers.
        Assert.Equal([Permissions.All.Count, Roles.DefaultPermissions.Count, rolePermissions, 3, 1, 4, 8, 5, 1, 0], first);

        // The second run goes against the same database, so any insert that does not check for an
        // existing row would raise a count.
        await services.InitializeDatabaseAsync(services.GetRequiredService<IConfiguration>());
        Assert.Equal(first, await CountReferenceRowsAsync(services));
    }
}
