/*
 * Reads and writes back-office settings through the injected database context: tax configurations,
 * application settings and business divisions. The list methods run untracked queries that project
 * straight into DTOs, so nothing they return is change-tracked. The create and update methods load
 * tracked entities, change them, and commit with one SaveChangesAsync call each.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Settings;

public sealed class SettingsService : ISettingsService
{
    private readonly IApplicationDbContext _db;
    public SettingsService(IApplicationDbContext db) => _db = db;

    /// <summary>
    /// Within each category, the newest EffectiveFrom comes first, so the current configuration
    /// leads its group.
    /// </summary>
    public async Task<IReadOnlyList<TaxConfigurationDto>> TaxConfigurationsAsync(CancellationToken ct = default)
        => await _db.TaxConfigurations.AsNoTracking().OrderBy(t => t.Category).ThenByDescending(t => t.EffectiveFrom)
            .Select(t => new TaxConfigurationDto(t.Id, t.Code, t.NameEn, t.NameAr, t.Category, t.Rate, t.ExemptionReasonCode, t.ExemptionReason, t.EffectiveFrom, t.EffectiveTo, t.IsDefault, t.IsActive))
            .ToListAsync(ct);

    public async Task<int> CreateTaxConfigurationAsync(TaxConfigurationRequest r, CancellationToken ct = default)
    {
        // validates category/rate consistency
        new TaxRate(0, r.Category, r.Rate, null, null).Validate();
        // Only the Standard category may omit a reason code; a blank or whitespace code counts as
        // missing.
        if (r.Category != TaxCategoryCode.S && string.IsNullOrWhiteSpace(r.ExemptionReasonCode))
            throw new BusinessRuleException("Tax.ExemptionReason", "Zero-rated, exempt and out-of-scope categories require an exemption reason code.");

        // Codes must be unique across all categories, not just within one.
        if (await _db.TaxConfigurations.AnyAsync(t => t.Code == r.Code, ct))
            throw new BusinessRuleException("Tax.Duplicate", $"Tax code {r.Code} already exists.");

        if (r.IsDefault)
        {
            // only one default per category
            var currentDefaults = await _db.TaxConfigurations
                .Where(t => t.IsDefault && t.Category == r.Category).ToListAsync(ct);
            foreach (var d in currentDefaults)
            {
                d.IsDefault = false;
                // A prior default that has no end date is closed the day before the new one
                // starts: a new EffectiveFrom on the 10th sets EffectiveTo to the 9th. An end date
                // that is already set is kept.
                d.EffectiveTo ??= r.EffectiveFrom.AddDays(-1);
            }
        }

        var config = new TaxConfiguration
        {
            Code = r.Code, NameEn = r.NameEn, NameAr = r.NameAr, Category = r.Category,
            Rate = r.Rate, ExemptionReasonCode = r.ExemptionReasonCode, ExemptionReason = r.ExemptionReason,
            EffectiveFrom = r.EffectiveFrom, EffectiveTo = r.EffectiveTo, IsDefault = r.IsDefault
        };
        _db.TaxConfigurations.Add(config);
        // One save commits the demoted defaults and the new row together.
        await _db.SaveChangesAsync(ct);
        return config.Id;
    }

    public async Task<IReadOnlyList<SettingDto>> SettingsAsync(CancellationToken ct = default)
        => await _db.ApplicationSettings.AsNoTracking().OrderBy(s => s.Group).ThenBy(s => s.Key)
            .Select(s => new SettingDto(s.Id, s.Group, s.Key, s.Value, s.Description)).ToListAsync(ct);

    public async Task UpdateSettingAsync(int id, string value, CancellationToken ct = default)
    {
        // A missing id throws NotFoundException instead of returning null.
        var setting = await _db.ApplicationSettings.FindAsync([id], ct) ?? throw new NotFoundException(nameof(ApplicationSetting), id);
        // The value is stored as given, with no type or format check.
        setting.Value = value;
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<DivisionDto>> DivisionsAsync(CancellationToken ct = default)
        => await _db.BusinessDivisions.AsNoTracking().OrderBy(d => d.SortOrder)
            .Select(d => new DivisionDto(d.Id, d.Code, d.NameEn, d.NameAr, d.Prefix, d.DefaultTaxConfigurationId, d.IsActive))
            .ToListAsync(ct);
}
