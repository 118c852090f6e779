/*
 * Extends the default Identity principal so a signed-in user also carries a full-name claim and
 * one permission claim for each distinct permission code granted by any of their roles.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Infrastructure.Persistence;
namespace SaudiOperationsCRM.Infrastructure.Identity;
public sealed class PermissionClaimsPrincipalFactory(
	UserManager<ApplicationUser> userManager, RoleManager<ApplicationRole> roleManager,
	IOptions<IdentityOptions> options, ApplicationDbContext db)
	: UserClaimsPrincipalFactory<ApplicationUser, ApplicationRole>(userManager, roleManager, options)
{
	protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
	{
		// The base claims (user id, name and role claims) come first, and the extra claims are
		// appended to that same identity.
		var identity = await base.GenerateClaimsAsync(user);
		identity.AddClaim(new Claim(CustomClaimTypes.FullName, user.FullName));
		foreach (var p in await GetPermissionsAsync(db, UserManager, user))
			identity.AddClaim(new Claim(CustomClaimTypes.Permission, p));
		return identity;
	}

	public static async Task<IReadOnlyList<string>> GetPermissionsAsync(
		ApplicationDbContext db, UserManager<ApplicationUser> users, ApplicationUser user)
	{
		var roleNames = await users.GetRolesAsync(user);
		// Roles are matched by name rather than id, and a permission held by two of the user's
		// roles yields a single code because of Distinct.
		return await db.RolePermissions
			.Where(rp => db.Roles.Any(r => r.Id == rp.RoleId && roleNames.Contains(r.Name!)))
			.Select(rp => rp.Permission.Code)
			.Distinct().ToListAsync();
	}
}
