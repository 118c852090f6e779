/*
 * Encrypts and decrypts single string fields under one Data Protection purpose. Decrypt turns a
 * failed unprotect into a fixed placeholder instead of throwing.
 */
using Microsoft.AspNetCore.DataProtection;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

/// <summary>
/// Encrypts sensitive fields (CSID, API secret) with ASP.NET Core Data Protection, whose keys are
/// environment-scoped and should be backed by DPAPI/managed keys in production.
/// </summary>
public sealed class DataProtectionFieldEncryptor(IDataProtectionProvider provider) : IFieldEncryptor
{
    /// <summary>
    /// The purpose string scopes the keys, so changing it makes every stored value decrypt to the
    /// placeholder.
    /// </summary>
    private readonly IDataProtector _protector = provider.CreateProtector("SaudiOperationsCRM.SensitiveFields.v1");

    public string Encrypt(string plainText) => _protector.Protect(plainText);

    public string Decrypt(string cipherText)
    {
        try
        {
            return _protector.Unprotect(cipherText);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return "[unreadable]"; // rotated/lost key — never crash the UI
        }
    }
}
