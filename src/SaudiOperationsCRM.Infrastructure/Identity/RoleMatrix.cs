/*
 * Defines read-only shapes for user and access administration: a user list row, and a
 * role-permission grid in which a cell is granted when its (role, code) pair is in Granted.
 */
using SaudiOperationsCRM.Domain.Entities.System;
namespace SaudiOperationsCRM.Infrastructure.Identity;
public sealed record UserListItem(string Id, string Email, string FullName, bool IsActive,
	bool LockedOut, DateTime? LastLoginAt, IReadOnlyList<string> Roles);

/// <summary>Role→permission matrix view.</summary>
public sealed record RoleMatrix(IReadOnlyList<string> Roles, IReadOnlyList<Permission> Permissions,
	IReadOnlySet<(string Role, string PermissionCode)> Granted);
