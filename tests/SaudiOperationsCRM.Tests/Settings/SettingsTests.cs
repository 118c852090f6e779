/* The settings page: a system setting saved through its inline form and a tax configuration added. */
using System.Net;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Settings;

/// <summary>
/// Tests in this collection share one AppFactory, so changed settings must be put back for the
/// other tests.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class SettingsTests(AppFactory app)
{
    [Fact]
    public async Task Setting_is_updated_and_tax_configuration_added()
    {
        using var admin = await app.SignInAsync();
        var footer = await app.DbAsync(db => db.ApplicationSettings.SingleAsync(s => s.Key == "InvoiceFooterEn"));
        // The first argument is the page the form sits on and the second is the handler it posts
        // to.
        using var saved = await admin.PostFormAsync("/Settings", "/Settings/Update", new() { ["id"] = $"{footer.Id}", ["value"] = "With thanks." });
        var page = await saved.Content.ReadAsStringAsync();
        Assert.Contains("Setting saved.", page);
        // The saved page must show the new value in the setting's input.
        Assert.Contains("name=\"value\" value=\"With thanks.\"", page);
        (await admin.PostFormAsync("/Settings", "/Settings/Update", new() { ["id"] = $"{footer.Id}", ["value"] = footer.Value })).Dispose();

        // The footer was posted back to its old value just before this, so the shared database is
        // left as the other tests expect. The rate is a fraction, 0.05, and the effective date
        // lies in the future.
        using var added = await admin.PostFormAsync("/Settings", "/Settings/CreateTax", new()
        {
            ["Code"] = "RED5", ["NameEn"] = "Reduced 5%", ["NameAr"] = "مخفض", ["Category"] = "S", ["Rate"] = "0.05",
            ["EffectiveFrom"] = "2030-01-01", ["IsDefault"] = "false",
        });
        // The page is decoded so that "%" and the Arabic name are compared as plain text.
        page = WebUtility.HtmlDecode(await added.Content.ReadAsStringAsync());
        Assert.Contains("Tax configuration added", page);
        Assert.Contains("<td>RED5</td><td>Reduced 5%", page);
    }
}
