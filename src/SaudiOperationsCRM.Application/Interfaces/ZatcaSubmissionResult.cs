using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Outcome of a submission to ZATCA.</summary>
public sealed record ZatcaSubmissionResult(
    ZatcaStatus Status,
    int? HttpStatusCode,
    IReadOnlyList<string> Errors,
    IReadOnlyList<string> Warnings,
    string? ClearedXml,
    string? RawResponse);
