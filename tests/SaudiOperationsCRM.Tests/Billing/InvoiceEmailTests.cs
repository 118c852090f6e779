/* E-mailing an invoice through the dispatcher: against an SMTP sink started here the message carries
   the invoice number and its PDF and the notification log records the send; a stopped server and
   a missing Smtp:Host answer false and the log records why. */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Tests.Support;
using SmtpSink;

namespace SaudiOperationsCRM.Tests.Billing;

/// <summary>
/// This class shares the collection's AppFactory, so it reads the same seeded invoices and
/// notification logs as the other classes.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class InvoiceEmailTests(AppFactory app)
{
    /// <summary>
    /// The invoice with the lowest id that has a number is picked, so both tests work on the same
    /// invoice. FirstAsync throws if no invoice has been issued yet.
    /// </summary>
    private static async Task<(int Id, string Number)> IssuedInvoiceAsync(IApplicationDbContext db) =>
        await db.Invoices.Where(i => i.InvoiceNumber != null).OrderBy(i => i.Id)
            .Select(i => ValueTuple.Create(i.Id, i.InvoiceNumber!)).FirstAsync();

    /// <summary>
    /// AsNoTracking makes a second read in the same scope return the row as now stored, not an
    /// entity the context already tracks. The highest Id is the latest send.
    /// </summary>
    private static async Task<NotificationLog> LastLogAsync(IApplicationDbContext db, int invoiceId) =>
        await db.NotificationLogs.AsNoTracking().Where(l => l.RelatedEntityId == invoiceId)
            .OrderByDescending(l => l.Id).FirstAsync();

    [Fact]
    public async Task Invoice_is_mailed_with_its_pdf_through_the_sink_and_a_stopped_server_is_logged_as_failed()
    {
        // The sink keeps each message it receives as an .eml file in a new folder. Start(0) lets
        // the system choose a free port, which is read back later through sink.Port.
        using var sink = new SmtpSinkServer(Path.Combine(app.Folder, "mail"));
        sink.Start(0);
        // A second host is built with the Smtp settings added in memory and pointed at the sink,
        // with SSL off. Because this source is added last, its values win over earlier
        // configuration.
        await using var mailing = app.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, config) =>
            config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Smtp:Host"] = "127.0.0.1", ["Smtp:Port"] = $"{sink.Port}", ["Smtp:EnableSsl"] = "false"
            })));
        // One scope serves both sends, so the dispatcher and the db reader share a single context.
        using var scope = mailing.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        var dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();
        var (id, number) = await IssuedInvoiceAsync(db);

        // True means the message was delivered. The folder is new, so exactly one .eml must appear
        // in it.
        Assert.True(await dispatcher.SendAsync(new SendInvoiceEmailCommand(id)));
        // Latin1 maps each byte to a single char, so the headers and the base64 text survive the
        // read unchanged.
        var eml = File.ReadAllText(Assert.Single(Directory.GetFiles(sink.Folder, "*.eml")), Encoding.Latin1);
        // The subject arrives as RFC 2047 encoded words (UTF-8 in base64), possibly split into
        // several. Each word is decoded and the pieces are joined.
        var subject = string.Concat(Regex.Matches(eml, @"=\?utf-8\?B\?([^?]*)\?=")
            .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value))));
        Assert.StartsWith($"Tax Invoice {number} ", subject);
        // This matches the attachment part named after the invoice number. It skips that part's
        // remaining header lines up to the blank line and captures the base64 body with its line
        // breaks, which Convert.FromBase64String ignores as whitespace.
        var pdf = Regex.Match(eml, $@"Content-Type: application/pdf; name={number}\.pdf\r\n(?:.+\r\n)*\r\n([A-Za-z0-9+/=\r\n]+)");
        Assert.StartsWith("%PDF-", Encoding.Latin1.GetString(Convert.FromBase64String(pdf.Groups[1].Value)));
        var log = await LastLogAsync(db, id);
        Assert.Equal(NotificationStatus.Sent, log.Status);
        Assert.NotNull(log.SentAt);
        Assert.Null(log.Error);
        Assert.Contains(number, log.Subject);

        // Once the sink stops, the connection fails. The command answers false instead of
        // throwing, and writes a new log row that has an error and no SentAt.
        sink.Stop();
        Assert.False(await dispatcher.SendAsync(new SendInvoiceEmailCommand(id)));
        log = await LastLogAsync(db, id);
        Assert.Equal(NotificationStatus.Failed, log.Status);
        Assert.Null(log.SentAt);
        Assert.False(string.IsNullOrEmpty(log.Error));
    }

    [Fact]
    public async Task Without_smtp_host_the_command_answers_false_and_the_log_says_smtp_is_not_configured()
    {
        // The shared host has no Smtp:Host, so the send is refused before any connection is made.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        var (id, _) = await IssuedInvoiceAsync(db);

        Assert.False(await scope.ServiceProvider.GetRequiredService<IDispatcher>().SendAsync(new SendInvoiceEmailCommand(id)));
        var log = await LastLogAsync(db, id);
        Assert.Equal(NotificationStatus.Failed, log.Status);
        Assert.Contains("SMTP is not configured", log.Error);
    }
}
