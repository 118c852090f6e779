/*
 * Turns a permission code placed on a controller or page into a check against the signed-in user's
 * claims. HasPermissionAttribute encodes the code into a policy name with the perm: prefix.
 * PermissionPolicyProvider strips the prefix off again and builds a policy that requires an
 * authenticated user plus a PermissionRequirement. PermissionHandler meets that requirement when a
 * matching permission claim is present, so code X becomes policy perm:X and requirement X.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Infrastructure.Identity;

namespace SaudiOperationsCRM.Infrastructure.Hosting;

/// <summary>
/// Requires one named permission: <c>[HasPermission(Permissions.OperationRecords.Create)]</c>.
/// </summary>
/// <remarks>
/// Implemented as an authorization <i>policy</i> (see <see cref="PermissionPolicyProvider"/>),
/// so the check in <see cref="PermissionHandler"/> applies in one place.
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class HasPermissionAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Several attributes on one target each add a policy, and all of them must pass, so stacking
    /// them requires every listed permission.
    /// </summary>
    public HasPermissionAttribute(string permission) : base(PermissionPolicyProvider.Prefix + permission) { }
}

public sealed class PermissionRequirement : IAuthorizationRequirement
{
    public PermissionRequirement(string permission) => Permission = permission;

    public string Permission { get; }
}

public sealed class PermissionHandler : AuthorizationHandler<PermissionRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        // Exact-match on the `permission` claim; the role tables are not consulted here.
        if (context.User.HasClaim(CustomClaimTypes.Permission, requirement.Permission))
            context.Succeed(requirement);

        // Without the claim the handler neither succeeds nor fails, which leaves the requirement
        // unmet, so authorization fails unless another handler meets it.
        return Task.CompletedTask;
    }
}

/// <summary>
/// Turns <c>"perm:" + code</c> into an authorization policy, so any controller or Razor
/// page can use <c>[HasPermission(Permissions.X)]</c> without a policy being registered
/// for each code.
/// </summary>
public sealed class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
{
    public const string Prefix = "perm:";

    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options) { }

    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        // Anything that is not one of ours resolves the usual way.
        if (!policyName.StartsWith(Prefix, StringComparison.Ordinal))
            return await base.GetPolicyAsync(policyName);

        // A new policy is built on every lookup. The prefix test above is ordinal and
        // case-sensitive, so perm:X yields requirement X, while Perm:X goes to the default
        // provider.
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .AddRequirements(new PermissionRequirement(policyName[Prefix.Length..]))
            .Build();
    }
}
