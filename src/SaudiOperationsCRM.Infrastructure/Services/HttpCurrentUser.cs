/*
 * Resolves who is acting, for auditing and permission checks. Inside a request it reads the
 * principal's claims. Outside a request it falls back to a name set with RunAs, or to system. An
 * authenticated principal with no name is reported as unknown.
 */
using Microsoft.AspNetCore.Http;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Infrastructure.Identity;

namespace SaudiOperationsCRM.Infrastructure.Services;

/// <summary>Ambient identity for background/scheduled work that has no HTTP request. Scoped via the
/// async-local flow, so such work is attributed to the job, not left as "system".</summary>
public static class BackgroundUserContext
{
    private static readonly System.Threading.AsyncLocal<string?> Current = new();

    public static IDisposable RunAs(string userName)
    {
        // Keeping the previous name lets nested RunAs scopes restore the outer job's name on
        // dispose instead of clearing it.
        var previous = Current.Value;
        Current.Value = userName;
        return new Restore(() => Current.Value = previous);
    }

    internal static string? UserName => Current.Value;

    private sealed class Restore(System.Action action) : IDisposable
    {
        public void Dispose() => action();
    }
}

public sealed class HttpCurrentUser(IHttpContextAccessor accessor) : ICurrentUser
{
    private System.Security.Claims.ClaimsPrincipal? Principal => accessor.HttpContext?.User;

    /// <summary>
    /// Null when there is no HTTP context or no NameIdentifier claim.
    /// </summary>
    public string? UserId => Principal?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;

    /// <summary>No HTTP context means ambient background work; a scoped override (if any) wins over
    /// the "system" default so scheduled work is attributable in the audit trail.</summary>
    public string UserName => Principal?.Identity?.IsAuthenticated == true
        ? Principal.Identity!.Name ?? "unknown"
        : BackgroundUserContext.UserName ?? "system";

    public bool IsAuthenticated => Principal?.Identity?.IsAuthenticated ?? false;

    public string? IpAddress => accessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

    public bool HasPermission(string permission)
    {
        // Background/scheduled work has no HTTP context — it must not be permission-gated.
        if (accessor.HttpContext is null) return true;
        // With a request present, an unauthenticated principal gets no special treatment: it
        // passes only if it carries a claim of type permission with this value.
        return Principal?.HasClaim(CustomClaimTypes.Permission, permission) ?? false;
    }
}
