/*
 * Lets controllers and views ask whether the signed-in user holds a permission code.
 */
using System.Security.Claims;
using SaudiOperationsCRM.Infrastructure.Identity;

namespace SaudiOperationsCRM.Web.Infrastructure;

public static class PrincipalExtensions
{
    /// <summary>Exact match on a "permission" claim, the same rule as the [HasPermission] policies.</summary>
    public static bool Can(this ClaimsPrincipal user, string permission) =>
        user.HasClaim(CustomClaimTypes.Permission, permission);
}
