using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Settings;

/// <summary>
/// Read-side projection of a <see cref="Domain.Entities.Operations.BusinessDivision"/> row.
/// </summary>
public sealed record DivisionDto(
    int Id,
    DivisionCode Code,
    string NameEn,
    string NameAr,
    string Prefix,
    int DefaultTaxConfigurationId,
    bool IsActive);
