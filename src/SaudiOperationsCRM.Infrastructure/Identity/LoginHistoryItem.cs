/*
 * Immutable row returned by LoginHistoryAsync for each sign-in record.
 */
namespace SaudiOperationsCRM.Infrastructure.Identity;

public sealed record LoginHistoryItem(
    DateTime Timestamp,
    string UserName,
    bool Succeeded,
    string? FailureReason,
    string? IpAddress,
    string? Channel);
