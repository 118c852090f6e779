/*
 * The result is a success flag plus optional error text. Attachments are passed as a read-only
 * collection, which may be empty.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Sends an email with optional file attachments. Implementations must never throw for
/// a transport failure — return (false, reason) so callers can log without breaking the
/// business operation that triggered the send.
/// </summary>
public interface IEmailSender
{
    Task<(bool Success, string? Error)> SendAsync(
        string to,
        string subject,
        string htmlBody,
        IReadOnlyCollection<EmailAttachment> attachments,
        CancellationToken cancellationToken = default);
}
