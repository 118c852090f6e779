/*
 * Starts the overdue sweep: once the app has started and then once a day, it sends
 * MarkOverdueInvoicesCommand through the dispatcher in a scope of its own, acting as the job, so
 * the invoices it marks carry the job's name in their audit stamps. It logs how many invoices it
 * marked, and logs a failure instead of stopping the app.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Infrastructure.Services;

namespace SaudiOperationsCRM.Infrastructure.Hosting;

public sealed class OverdueInvoiceSweep(IServiceScopeFactory scopes, ILogger<OverdueInvoiceSweep> logger) : BackgroundService
{
    public const string JobName = "overdue-invoice-sweep";

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var daily = new PeriodicTimer(TimeSpan.FromDays(1));
        do await SweepAsync(stoppingToken);
        while (await daily.WaitForNextTickAsync(stoppingToken));
    }

    /// <summary>One pass of the sweep.</summary>
    public async Task SweepAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var scope = scopes.CreateScope();
            using var job = BackgroundUserContext.RunAs(JobName);
            var marked = await scope.ServiceProvider.GetRequiredService<IDispatcher>()
                .SendAsync(new MarkOverdueInvoicesCommand(), cancellationToken);
            logger.LogInformation("Overdue sweep: {Count} invoice(s) marked overdue.", marked);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Overdue sweep failed.");
        }
    }
}
