namespace SaudiOperationsCRM.Application.Features.Settings;

/// <summary>
/// Read-side projection of a <see cref="Domain.Entities.System.ApplicationSetting"/> row.
/// </summary>
public sealed record SettingDto(
    int Id,
    string Group,
    string Key,
    string? Value,
    string? Description);
