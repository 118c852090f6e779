/*
 * Sends an HTML email with attachments through a configured SMTP server. The outcome is reported
 * as a Success flag plus error text instead of throwing for common failures. A missing Host returns
 * early, before any message is built.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class SmtpOptions
{
    public string? Host { get; set; }
    /// <summary>
    /// By default, port 587 is paired with SSL enabled.
    /// </summary>
    public int Port { get; set; } = 587;
    public bool EnableSsl { get; set; } = true;
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public string FromAddress { get; set; } = "billing@example.invalid";
    public string FromName { get; set; } = "Operations CRM Billing";
}

/// <summary>
/// SMTP email behind IEmailSender. Until Host is configured the sender reports unconfigured
/// instead of failing, matching the disabled-by-default posture of the ZATCA gateway.
/// </summary>
public sealed class SmtpEmailSender(IOptions<SmtpOptions> options, ILogger<SmtpEmailSender> logger) : IEmailSender
{
    public async Task<(bool Success, string? Error)> SendAsync(
        string to, string subject, string htmlBody,
        IReadOnlyCollection<EmailAttachment> attachments, CancellationToken cancellationToken = default)
    {
        var smtp = options.Value;
        if (string.IsNullOrWhiteSpace(smtp.Host))
            return (false, "SMTP is not configured (Smtp:Host). Email was not sent.");

        try
        {
            using var message = new MailMessage
            {
                From = new MailAddress(smtp.FromAddress, smtp.FromName),
                Subject = subject,
                Body = htmlBody,
                IsBodyHtml = true
            };
            // A malformed recipient address throws here, and the filter below turns it into a
            // failed result.
            message.To.Add(to);
            foreach (var attachment in attachments)
                message.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.FileName, attachment.ContentType));

            // A new client is created for each call and disposed after sending; credentials are
            // set only when a user name is configured.
            using var client = new SmtpClient(smtp.Host, smtp.Port) { EnableSsl = smtp.EnableSsl };
            if (!string.IsNullOrEmpty(smtp.UserName))
                client.Credentials = new NetworkCredential(smtp.UserName, smtp.Password);

            await client.SendMailAsync(message, cancellationToken);
            return (true, null);
        }
        catch (Exception ex) when (ex is SmtpException or InvalidOperationException or FormatException)
        {
            logger.LogWarning(ex, "Email to {Recipient} failed", to);
            return (false, ex.Message);
        }
    }
}
