/*
 * Builds an ApplicationDbContext for the migration tools without starting the app's host: it reads
 * configuration from user secrets and environment variables, gets the connection string through
 * DependencyInjection.GetConnectionString and configures SQL Server with it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;
using SaudiOperationsCRM.Application.Interfaces;
namespace SaudiOperationsCRM.Infrastructure.Persistence;

/// <summary>
/// Design-time factory for Add-Migration / Update-Database.
/// Picks up the SQL Server connection string from user-secrets (or env vars).
///
/// The design-time path uses a trivial pass-through encryptor.
/// </summary>
public sealed class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<ApplicationDbContext>
{
    public const string UserSecretsId = "saudi-operations-crm-7f2c1e9a";

    public ApplicationDbContext CreateDbContext(string[] args)
    {
        // Environment variables are added after user secrets, so a key that is present in both
        // takes its value from the environment.
        var config = new ConfigurationBuilder()
            .AddUserSecrets(UserSecretsId)
            .AddEnvironmentVariables()
            .Build();

        var connectionString = DependencyInjection.GetConnectionString(config);

        var options = new DbContextOptionsBuilder<ApplicationDbContext>()
            .UseSqlServer(connectionString)
            .Options;

        // Apart from the options and the encryptor, the last two constructor arguments are passed
        // as null.
        return new ApplicationDbContext(options, new DesignTimeEncryptor(), null, null);
    }

    private sealed class DesignTimeEncryptor : IFieldEncryptor
    {
        public string Encrypt(string plainText) => plainText;
        public string Decrypt(string cipherText) => cipherText;
    }
}
