/*
 * Sign takes the model plus its already generated XML, so XML generation always comes before
 * signing.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public interface IZatcaSignatureService
{
    /// <summary>False when no usable private key/secret is configured. Signing is skipped.</summary>
    bool IsConfigured { get; }

    ZatcaSignatureResult Sign(ZatcaDocumentModel model, string xml);
}
