/*
 * An Identity role with a free-text description; its permissions are RolePermission rows.
 */
using Microsoft.AspNetCore.Identity;

namespace SaudiOperationsCRM.Infrastructure.Identity;

public sealed class ApplicationRole : IdentityRole
{
    public ApplicationRole() { }

    public ApplicationRole(string roleName) : base(roleName) { }

    public string? Description { get; set; }
}
