/*
 * Lets administrators list users and change them, with every action passed to
 * UserAdministrationService; form posts report through Done and return to Index, while permission
 * toggles answer with JSON.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>User management (Users.Manage) — create/activate/reset.</summary>
[HasPermission("Users.Manage")]
public sealed class UsersController(UserAdministrationService admin) : AppController
{
    /// <summary>
    /// Users, role names, the role-permission matrix and login history are awaited one after
    /// another, and the history call passes only ct, keeping its other defaults.
    /// </summary>
    public async Task<IActionResult> Index(CancellationToken ct)
        => View(new UsersViewModel(
            await admin.UsersAsync(ct),
            admin.RoleNames(),
            await admin.MatrixAsync(ct),
            await admin.LoginHistoryAsync(ct: ct)));

    [HttpPost]
    public async Task<IActionResult> Create(string email, string fullName, string role, string password)
    {
        await admin.CreateUserAsync(email, fullName, role, password);
        return Done("User created.", nameof(Index));
    }

    [HttpPost]
    public async Task<IActionResult> SetRole(string id, string role)
    {
        await admin.SetRoleAsync(id, role);
        return Done("Role updated.", nameof(Index));
    }

    [HttpPost]
    public async Task<IActionResult> SetActive(string id, bool active)
    {
        await admin.SetActiveAsync(id, active);
        return Done(active ? "User activated." : "User deactivated.", nameof(Index));
    }

    [HttpPost]
    public async Task<IActionResult> SetPermission(string role, string permission, bool grant, CancellationToken ct)
    {
        await admin.SetPermissionAsync(role, permission, grant, ct);
        // The reply is always ok = true once SetPermissionAsync returns; if it throws, this line
        // is never reached.
        return Json(new { ok = true });
    }
}
