/*
 * Admin settings contract. It covers tax configurations (list and create), key-value application
 * settings updated by id with a new string value, and a read-only list of divisions.
 */
namespace SaudiOperationsCRM.Application.Features.Settings;

public interface ISettingsService
{
    // Tax configurations
    Task<IReadOnlyList<TaxConfigurationDto>> TaxConfigurationsAsync(CancellationToken ct = default);
    Task<int> CreateTaxConfigurationAsync(TaxConfigurationRequest r, CancellationToken ct = default);

    // Application settings (key -> value)
    Task<IReadOnlyList<SettingDto>> SettingsAsync(CancellationToken ct = default);
    Task UpdateSettingAsync(int id, string value, CancellationToken ct = default);

    // Reference data
    Task<IReadOnlyList<DivisionDto>> DivisionsAsync(CancellationToken ct = default);
}
