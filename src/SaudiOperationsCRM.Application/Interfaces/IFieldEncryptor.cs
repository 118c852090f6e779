/*
 * Encrypt and Decrypt map strings to strings, and Decrypt expects Encrypt's output.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Symmetric field-level encryption for sensitive values (e.g. certificate private keys).</summary>
public interface IFieldEncryptor
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}
