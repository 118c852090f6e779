/*
 * One note line's input; tax configuration id may be null.
 */
namespace SaudiOperationsCRM.Application.Features.Payments;

public sealed record NoteLineInput(
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    int? TaxConfigurationId);
