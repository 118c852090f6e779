/*
 * Defines the tax configuration shapes: a read projection with the stored row's Id and active
 * flag, and a write request holding the same editable fields.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Settings;

/// <summary>
/// Read-side projection of a <see cref="Domain.Entities.System.TaxConfiguration"/> row.
/// </summary>
public sealed record TaxConfigurationDto(
    int Id,
    string Code,
    string NameEn,
    string NameAr,
    TaxCategoryCode Category,
    decimal Rate,
    string? ExemptionReasonCode,
    string? ExemptionReason,
    DateOnly EffectiveFrom,
    DateOnly? EffectiveTo,
    bool IsDefault,
    bool IsActive);

/// <summary>
/// Used for both create and update; it has no Id or IsActive, so this request cannot set either.
/// </summary>
public sealed record TaxConfigurationRequest(
    string Code,
    string NameEn,
    string NameAr,
    TaxCategoryCode Category,
    decimal Rate,
    string? ExemptionReasonCode,
    string? ExemptionReason,
    DateOnly EffectiveFrom,
    DateOnly? EffectiveTo,
    bool IsDefault);
