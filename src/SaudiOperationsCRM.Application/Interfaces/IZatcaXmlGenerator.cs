/*
 * Produces the XML string that validation and signing then receive alongside the model.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public interface IZatcaXmlGenerator
{
    /// <summary>Serializes the model as a UBL-compliant ZATCA invoice XML document.</summary>
    string Generate(ZatcaDocumentModel model);
}
