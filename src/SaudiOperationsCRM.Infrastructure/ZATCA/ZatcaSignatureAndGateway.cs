/*
 * Supplies a signing step without a certificate and a gateway that never submits. Signing returns
 * the XML as given, with its SHA-256 hash and a Phase 1 QR. Clearance and reporting both return
 * the same fixed not-submitted result at once.
 */
using System.Security.Cryptography;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>
/// Default binding used until the certificate pipeline is in place: produces the SHA-256 of
/// the XML bytes and a Phase 1 QR, with no X.509 signature. <see cref="IsConfigured"/> is
/// false, so nothing is ever transmitted.
/// </summary>
public sealed class UnconfiguredZatcaSignatureService : IZatcaSignatureService
{
    public bool IsConfigured => false;

    public ZatcaSignatureResult Sign(ZatcaDocumentModel model, string xml)
    {
        // The hash covers the UTF-8 bytes of the exact XML string, so any change in whitespace
        // gives a different Base64 value.
        var hash = Convert.ToBase64String(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(xml)));
        // The QR uses the Arabic seller name and the tax-inclusive total; a field over 255 UTF-8
        // bytes makes the encoder throw.
        var qr = ZatcaQrEncoder.EncodePhase1(
            model.Seller.NameAr,
            model.Seller.VatNumber,
            model.IssueDateTimeUtc,
            model.TaxInclusiveAmount,
            model.VatTotal);
        return new ZatcaSignatureResult(xml, hash, qr, false);
    }
}

/// <summary>Gateway used until onboarding produces credentials and certificates.</summary>
public sealed class DisabledZatcaGateway : IZatcaClearanceService, IZatcaReportingService
{
    /// <summary>
    /// One shared result with status NotSubmitted is returned for every call, and no network request is
    /// made.
    /// </summary>
    private static readonly ZatcaSubmissionResult NotSubmitted = new(
        ZatcaStatus.NotSubmitted, null, [], ["ZATCA integration is disabled; document was not submitted."], null, null);

    public Task<ZatcaSubmissionResult> ClearAsync(ZatcaDocumentModel model, ZatcaSignatureResult signed, CancellationToken cancellationToken = default)
        => Task.FromResult(NotSubmitted);

    public Task<ZatcaSubmissionResult> ReportAsync(ZatcaDocumentModel model, ZatcaSignatureResult signed, CancellationToken cancellationToken = default)
        => Task.FromResult(NotSubmitted);
}
