/*
 * Backs the settings page: Index loads tax configurations, system settings and divisions into one
 * view model, and the two posts update a setting by id or add a tax configuration through
 * ISettingsService.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Features.Settings;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>System settings / Tax configuration / Divisions.</summary>
[HasPermission("Settings.Manage")]
public sealed class SettingsController(ISettingsService settings) : AppController
{
    public async Task<IActionResult> Index(CancellationToken ct)
        => View(new SettingsViewModel(
            await settings.TaxConfigurationsAsync(ct),
            await settings.SettingsAsync(ct),
            await settings.DivisionsAsync(ct)));

    [HttpPost]
    public async Task<IActionResult> Update(int id, string value, CancellationToken ct)
    {
        // The value is passed on exactly as the form sent it, as a string, with no checks made
        // here.
        await settings.UpdateSettingAsync(id, value, ct);
        return Done("Setting saved.", nameof(Index));
    }

    [HttpPost]
    public async Task<IActionResult> CreateTax(TaxConfigurationRequest r, CancellationToken ct)
    {
        await settings.CreateTaxConfigurationAsync(r, ct);
        return Done("Tax configuration added (effective-dated; existing invoices are unaffected).", nameof(Index));
    }
}
