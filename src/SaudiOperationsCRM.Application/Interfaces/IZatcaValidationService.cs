/*
 * Checks a model against its generated XML and returns the outcome as a result.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public interface IZatcaValidationService
{
    ZatcaValidationResult Validate(ZatcaDocumentModel model, string xml);
}
