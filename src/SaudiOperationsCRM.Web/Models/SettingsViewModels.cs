using SaudiOperationsCRM.Application.Features.Settings;
using SaudiOperationsCRM.Infrastructure.Identity;

namespace SaudiOperationsCRM.Web.Models;

/// <summary>Settings page: taxes, key/value settings, and divisions.</summary>
/// <param name="Taxes">Tax configurations.</param>
/// <param name="Settings">Application settings.</param>
/// <param name="Divisions">Divisions.</param>
public sealed record SettingsViewModel(
    IReadOnlyList<TaxConfigurationDto> Taxes,
    IReadOnlyList<SettingDto> Settings,
    IReadOnlyList<DivisionDto> Divisions);

/// <summary>Users &amp; roles page model: directory, role catalog, permission matrix, login history.</summary>
/// <param name="Users">Application users.</param>
/// <param name="Roles">Existing role names.</param>
/// <param name="Matrix">Permission codes per role.</param>
/// <param name="Logins">Recent login attempts.</param>
public sealed record UsersViewModel(
    IReadOnlyList<UserListItem> Users,
    IReadOnlyList<string> Roles,
    RoleMatrix Matrix,
    IReadOnlyList<LoginHistoryItem> Logins);
