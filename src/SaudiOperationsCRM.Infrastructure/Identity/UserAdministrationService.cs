/*
 * Manages staff accounts and the role/permission grid on top of ASP.NET Core Identity and the
 * app's EF Core context. Reads go straight to UserManager, RoleManager or the context and are
 * turned into list records. Each change first checks its input and the self-protection rules, then
 * applies the change through Identity or the context, then writes an audit row through AuditAsync.
 * Check turns Identity failures into validation exceptions, and ICurrentUser supplies the acting
 * user for both the self-protection checks and the audit rows.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Infrastructure.Persistence;

namespace SaudiOperationsCRM.Infrastructure.Identity;

/// <summary>
/// Back office for accounts and the role/permission matrix.
/// </summary>
/// <remarks>
/// <para>
/// Every mutation writes an <see cref="AuditLog"/> row. A user cannot remove their own
/// <c>Super Admin</c> role or deactivate their own account, guarded here rather than left
/// to the UI.
/// </para>
/// <para>
/// Granting changes the <i>role</i> permission set, not the user's <c>SecurityStamp</c>.
/// Revoking a user's access outright goes through <see cref="SetActiveAsync"/>, which does
/// invalidate the stamp.
/// </para>
/// </remarks>
public sealed class UserAdministrationService
{
    private readonly UserManager<ApplicationUser> _users;
    private readonly RoleManager<ApplicationRole> _roles;
    private readonly ApplicationDbContext _db;
    private readonly ICurrentUser _currentUser;

    public UserAdministrationService(
        UserManager<ApplicationUser> users,
        RoleManager<ApplicationRole> roles,
        ApplicationDbContext db,
        ICurrentUser currentUser)
    {
        _users = users;
        _roles = roles;
        _db = db;
        _currentUser = currentUser;
    }

    public async Task<IReadOnlyList<UserListItem>> UsersAsync(CancellationToken ct = default)
    {
        // Users are loaded sorted by email, and then each user's roles are fetched with a separate
        // GetRolesAsync call inside the loop, so the result keeps email order.
        var users = await _users.Users.OrderBy(u => u.Email).ToListAsync(ct);
        var result = new List<UserListItem>();

        foreach (var user in users)
        {
            var roles = await _users.GetRolesAsync(user);
            // The locked-out flag is true only while LockoutEnd lies in the future, so a user
            // whose lockout ended an hour ago, or who never had one, shows as not locked.
            result.Add(new UserListItem(
                user.Id,
                user.Email!,
                user.FullName,
                user.IsActive,
                user.LockoutEnd is { } end && end > DateTimeOffset.UtcNow,
                user.LastLoginAt,
                roles.ToList()));
        }

        return result;
    }

    public IReadOnlyList<string> RoleNames() =>
        _roles.Roles.OrderBy(r => r.Name).Select(r => r.Name!).ToList();

    /// <summary>
    /// The whole role/permission matrix: every role, every permission in the catalogue,
    /// and which cells are filled. Permissions come back grouped by module and ordered by
    /// code so the UI can lay it out directly.
    /// </summary>
    public async Task<RoleMatrix> MatrixAsync(CancellationToken ct = default)
    {
        var roles = await _roles.Roles.OrderBy(r => r.Name).ToListAsync(ct);
        var permissions = await _db.Permissions
            .OrderBy(p => p.Module).ThenBy(p => p.Code)
            .ToListAsync(ct);

        // Each grant is loaded as a role id plus the permission code reached through the
        // Permission navigation, so no role or permission entity is materialised here.
        var grants = await _db.RolePermissions
            .Select(rp => new { rp.RoleId, rp.Permission.Code })
            .ToListAsync(ct);

        var byId = roles.ToDictionary(r => r.Id, r => r.Name!);
        // Grants become (role name, code) value tuples in a hash set, so checking one cell of the
        // grid is a constant-time Contains on that pair.
        var granted = grants.Select(g => (Role: byId[g.RoleId], g.Code)).ToHashSet();

        return new RoleMatrix(
            Roles: roles.Select(r => r.Name!).ToList(),
            Permissions: permissions,
            Granted: granted);
    }

    /// <summary>
    /// Grants or revokes one cell of the matrix. <c>Super Admin</c> is deliberately
    /// immovable: it always holds every permission, so its row cannot be edited.
    /// </summary>
    public async Task SetPermissionAsync(string roleName, string permission, bool grant,
        CancellationToken ct = default)
    {
        // This is an exact string comparison that runs before any lookup, so the Super Admin row
        // is refused even when the role and permission both exist.
        if (roleName == Roles.SuperAdmin)
        {
            throw new BusinessRuleException("Role.SuperAdmin",
                "Super Admin always has every permission.");
        }

        var role = await _roles.FindByNameAsync(roleName)
            ?? throw new NotFoundException("Role", roleName);

        var perm = await _db.Permissions.FirstOrDefaultAsync(p => p.Code == permission, ct)
            ?? throw new NotFoundException("Permission", permission);

        // Looking up the existing link first makes the call idempotent: granting a permission the
        // role already holds, or revoking one it lacks, reaches the early return without saving or
        // auditing.
        var existing = await _db.RolePermissions
            .FirstOrDefaultAsync(rp => rp.RoleId == role.Id && rp.PermissionId == perm.Id, ct);

        if (grant && existing is null)
        {
            _db.RolePermissions.Add(new RolePermission { RoleId = role.Id, PermissionId = perm.Id });
        }
        else if (!grant && existing is not null)
        {
            _db.RolePermissions.Remove(existing);
        }
        else
        {
            return;
        }

        await _db.SaveChangesAsync(ct);
        await AuditAsync(grant ? "PermissionGranted" : "PermissionRevoked", role.Id,
            roleName + ": " + permission);
    }

    /// <summary>
    /// Sign-in records, newest first, capped at <paramref name="take"/> rows.
    /// </summary>
    public async Task<IReadOnlyList<LoginHistoryItem>> LoginHistoryAsync(int take = 200,
        CancellationToken ct = default)
    {
        // Sorting runs before Take, so the cap keeps the most recent rows; take = 0 returns an
        // empty list.
        return await _db.LoginHistories
            .OrderByDescending(l => l.Timestamp)
            .Take(take)
            .Select(l => new LoginHistoryItem(
                l.Timestamp, l.UserName, l.Succeeded, l.FailureReason, l.IpAddress, l.Channel))
            .ToListAsync(ct);
    }

    public async Task CreateUserAsync(string email, string fullName, string role, string password)
    {
        // The role is checked before the account is created, so an unknown role name stops the
        // call before any user is stored.
        if (await _roles.FindByNameAsync(role) is null)
            throw new BusinessRuleException("User.Role", $"Role '{role}' does not exist.");

        // The email doubles as the user name, the address is marked confirmed without a
        // confirmation step, and lockout is switched on for the account.
        var user = new ApplicationUser
        {
            UserName = email,
            Email = email,
            FullName = fullName,
            EmailConfirmed = true,
            LockoutEnabled = true
        };

        // Any Identity error, such as a rejected password, stops the call here through Check,
        // before the role is added or anything is audited.
        Check(await _users.CreateAsync(user, password));
        Check(await _users.AddToRoleAsync(user, role));

        await AuditAsync("UserCreated", user.Id, $"{email} ({role})");
    }

    public async Task SetRoleAsync(string userId, string role)
    {
        var user = await _users.FindByIdAsync(userId)
            ?? throw new NotFoundException("User", userId);

        // Only the acting user moving themselves out of Super Admin is blocked: a Super Admin
        // choosing any other role for their own id throws, while choosing Super Admin again or
        // editing another user passes. This check runs before the role name is validated.
        if (user.Id == _currentUser.UserId && role != Roles.SuperAdmin && await _users.IsInRoleAsync(user, Roles.SuperAdmin))
            throw new BusinessRuleException("User.SelfDemotion", "You cannot remove your own Super Admin role.");

        if (await _roles.FindByNameAsync(role) is null)
            throw new BusinessRuleException("User.Role", $"Role '{role}' does not exist.");

        // Every current role is removed before the new one is added, so a successful call leaves
        // the user with exactly one role.
        Check(await _users.RemoveFromRolesAsync(user, await _users.GetRolesAsync(user)));
        Check(await _users.AddToRoleAsync(user, role));

        // A role change has to take effect on the user's next request, not the next sign-in.
        await _users.UpdateSecurityStampAsync(user);

        await AuditAsync("UserRoleChanged", user.Id, $"{user.Email} → {role}");
    }

    public async Task SetActiveAsync(string userId, bool active)
    {
        var user = await _users.FindByIdAsync(userId)
            ?? throw new NotFoundException("User", userId);

        // Only deactivating oneself is refused; reactivating one's own account, or acting on
        // another account, goes ahead.
        if (user.Id == _currentUser.UserId && !active)
            throw new BusinessRuleException("User.SelfDisable", "You cannot deactivate your own account.");

        user.IsActive = active;
        Check(await _users.UpdateAsync(user));

        // Deactivating must cut the account off now, not when its cookie expires.
        await _users.UpdateSecurityStampAsync(user);

        await AuditAsync(active ? "UserActivated" : "UserDeactivated", user.Id, user.Email!);
    }

    /// <summary>
    /// Each audit row carries the acting user, the caller's IP address and the UTC time. EntityId
    /// holds a role id for permission changes and a user id for account changes.
    /// </summary>
    private async Task AuditAsync(string action, string entityId, string details)
    {
        _db.AuditLogs.Add(new AuditLog
        {
            UserId = _currentUser.UserId,
            UserName = _currentUser.UserName,
            Action = action,
            EntityName = "Identity",
            EntityId = entityId,
            NewValues = details,
            IpAddress = _currentUser.IpAddress,
            Timestamp = DateTime.UtcNow
        });

        await _db.SaveChangesAsync();
    }

    private static void Check(IdentityResult result)
    {
        // All Identity error descriptions are gathered under the single key User, so two failed
        // password rules produce one entry holding both messages.
        if (!result.Succeeded)
        {
            throw new ValidationFailedException(new Dictionary<string, string[]>
            {
                ["User"] = result.Errors.Select(e => e.Description).ToArray()
            });
        }
    }
}
