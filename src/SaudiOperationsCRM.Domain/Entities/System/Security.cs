/*
 * Access-control and audit records: permissions and their grants to Identity roles, the
 * administrative audit trail and the sign-in history.
 */
using SaudiOperationsCRM.Domain.Common;

namespace SaudiOperationsCRM.Domain.Entities.System;

public class Permission : BaseEntity
{
    /// <summary>Dotted key such as Customers.CreditLimit, carried as a claim.</summary>
    public string Code { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string? Description { get; set; }
}

/// <summary>Grants one permission to one Identity role.</summary>
public class RolePermission : BaseEntity
{
    public string RoleId { get; set; } = string.Empty;
    public int PermissionId { get; set; }
    public Permission Permission { get; set; } = null!;
}

public class AuditLog : BaseEntity
{
    public string? UserId { get; set; }
    public string? UserName { get; set; }
    public string Action { get; set; } = string.Empty;
    public string EntityName { get; set; } = string.Empty;
    public string? EntityId { get; set; }
    public string? NewValues { get; set; }
    public string? IpAddress { get; set; }
    public DateTime Timestamp { get; set; }
}

public class LoginHistory : BaseEntity
{
    public string? UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public bool Succeeded { get; set; }
    public string? Channel { get; set; }
    public DateTime Timestamp { get; set; }
    public string? FailureReason { get; set; }
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
}
