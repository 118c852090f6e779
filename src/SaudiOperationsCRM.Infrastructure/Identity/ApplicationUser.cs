/*
 * The staff account stored by ASP.NET Core Identity: the Identity user plus the display name, the
 * active switch that sign-in checks and the time of the last successful sign-in.
 */
using Microsoft.AspNetCore.Identity;

namespace SaudiOperationsCRM.Infrastructure.Identity;

public sealed class ApplicationUser : IdentityUser
{
    public string FullName { get; set; } = string.Empty;

    /// <summary>
    /// True for a new account; an inactive account cannot sign in.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public DateTime? LastLoginAt { get; set; }
}
