/*
 * Same shape as clearance: it takes the model with its signature result and returns a
 * ZatcaSubmissionResult, so it runs after signing.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Simplified (B2C) invoice reporting. Never called in Simulation mode. Implementations
/// must never throw — return a failure result with a reason instead.
/// </summary>
public interface IZatcaReportingService
{
    Task<ZatcaSubmissionResult> ReportAsync(ZatcaDocumentModel model, ZatcaSignatureResult signed, CancellationToken cancellationToken = default);
}
