/*
 * Registers the Infrastructure part: the EF Core context (SQL Server, or SQLite when
 * Database:Provider is Sqlite) under its own type and IApplicationDbContext, the unit of work and
 * the database-backed services, the clock, the acting user, encryption, files, e-mail, Excel, the
 * ZATCA pipeline, user administration, the seeder, the daily overdue sweep and the options bound
 * from the Seed, Smtp, Zatca and Storage sections. GetConnectionString is shared with the
 * design-time factory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Infrastructure.Persistence.Seed;
using SaudiOperationsCRM.Infrastructure.Services;
using SaudiOperationsCRM.Infrastructure.ZATCA;

namespace SaudiOperationsCRM.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// ConnectionStrings:DefaultConnection, which the environment variable
    /// ConnectionStrings__DefaultConnection overrides.
    /// </summary>
    public static string GetConnectionString(IConfiguration configuration)
        => configuration.GetConnectionString("DefaultConnection") is { Length: > 0 } connectionString
            ? connectionString
            : throw new InvalidOperationException(
                "ConnectionStrings:DefaultConnection is not configured. Set it in the settings, with "
                + "'dotnet user-secrets set \"ConnectionStrings:DefaultConnection\" \"<connection string>\"' "
                + "or with the ConnectionStrings__DefaultConnection environment variable.");

    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // Not pooled: the context takes the scoped acting user.
        services.AddDbContext<ApplicationDbContext>(o =>
        {
            if (string.Equals(configuration["Database:Provider"], "Sqlite", StringComparison.OrdinalIgnoreCase))
                o.UseSqlite(GetConnectionString(configuration));
            else
                o.UseSqlServer(GetConnectionString(configuration));
        });
        services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<ApplicationDbContext>());
        services.AddScoped<IUnitOfWork, EfUnitOfWork>();
        services.AddScoped<IDocumentNumberGenerator, DocumentNumberGenerator>();
        services.AddScoped<ITaxRateResolver, TaxRateResolver>();
        services.AddScoped<IServiceTransactionFactory, ServiceTransactionFactory>();

        services.AddHttpContextAccessor();
        // The encryptor is a singleton because the model caches the passport converter with the
        // first instance it sees.
        services.AddDataProtection();
        services.AddSingleton<IClock, SystemClock>();
        services.AddScoped<ICurrentUser, HttpCurrentUser>();
        services.AddSingleton<IFieldEncryptor, DataProtectionFieldEncryptor>();
        services.AddSingleton<IFileStorage, LocalFileStorage>();
        services.AddSingleton<IEmailSender, SmtpEmailSender>();
        services.AddSingleton<IExcelExporter, ClosedXmlExcelExporter>();
        services.AddSingleton<IPdfDocumentService, Documents.QuestPdfDocumentService>();

        // The program ships no live gateway or signer: documents are signed without a
        // certificate and never transmitted.
        services.AddScoped<IZatcaXmlGenerator, UblXmlGenerator>();
        services.AddScoped<IZatcaValidationService, ZatcaValidationService>();
        services.AddScoped<IZatcaSignatureService, UnconfiguredZatcaSignatureService>();
        services.AddScoped<DisabledZatcaGateway>();
        services.AddScoped<IZatcaClearanceService>(sp => sp.GetRequiredService<DisabledZatcaGateway>());
        services.AddScoped<IZatcaReportingService>(sp => sp.GetRequiredService<DisabledZatcaGateway>());
        services.AddScoped<IZatcaInvoiceService, ZatcaInvoiceService>();
        services.AddScoped<ZatcaCredentialProvider>();

        services.AddScoped<UserAdministrationService>();
        services.AddScoped<DatabaseSeeder>();
        services.AddHostedService<OverdueInvoiceSweep>();

        services.Configure<SeedOptions>(configuration.GetSection("Seed"));
        services.Configure<SmtpOptions>(configuration.GetSection("Smtp"));
        services.Configure<ZatcaOptions>(configuration.GetSection("Zatca"));
        services.Configure<StorageOptions>(configuration.GetSection("Storage"));
        return services;
    }
}
