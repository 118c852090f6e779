/*
 * Fetches the signing credentials: it reads the one active certificate row through the application
 * context, decrypts its stored secret with the field encryptor, and splits the plain text into a
 * certificate part and a key part.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Zatca;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>Loads the active CSID certificate + unwraps its secret.</summary>
public sealed class ZatcaCredentialProvider
{
    private readonly IApplicationDbContext _db;
    private readonly IFieldEncryptor _encryptor;

    public ZatcaCredentialProvider(IApplicationDbContext db, IFieldEncryptor encryptor)
    {
        _db = db;
        _encryptor = encryptor;
    }

    /// <returns>(CertificatePem base64/PEM, PrivateKeyPem)</returns>
    public async Task<(string CertBase64, string PrivateKeyPem)> GetAsync(CancellationToken ct)
    {
        // The row must be both flagged IsActive and in Active status. When none matches, the call
        // throws rather than returning empty credentials.
        var cert = await _db.ZatcaCertificates
            .FirstOrDefaultAsync(c => c.IsActive && c.Status == CertificateStatus.Active, ct)
            ?? throw new InvalidOperationException("No active ZATCA certificate (CSID) is configured.");

        var combined = _encryptor.Decrypt(cert.EncryptedSecret ?? throw new InvalidOperationException("Certificate secret missing."));
        // stored as "<certPem>\n<keyPem>"
        var parts = combined.Split('\n', 2);
        // Split stops at the first newline, so line breaks inside the key PEM are kept. A secret
        // with no newline gives an empty key string.
        return (parts[0], parts.Length > 1 ? parts[1] : string.Empty);
    }
}
