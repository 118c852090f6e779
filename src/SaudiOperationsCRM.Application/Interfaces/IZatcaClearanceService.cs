/*
 * Takes the document model together with its signature result, so signing must come first. The
 * outcome is returned as a ZatcaSubmissionResult.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Standard (B2B) invoice clearance. Never called in Simulation mode. Implementations
/// must never throw — return a failure result with a reason instead.
/// </summary>
public interface IZatcaClearanceService
{
    Task<ZatcaSubmissionResult> ClearAsync(ZatcaDocumentModel model, ZatcaSignatureResult signed, CancellationToken cancellationToken = default);
}
