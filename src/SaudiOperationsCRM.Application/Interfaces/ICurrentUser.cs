/*
 * Read-only view of the acting identity, plus a permission check by string name.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Identity of the user or system context performing the current operation.</summary>
public interface ICurrentUser
{
    string UserId { get; }
    string UserName { get; }
    bool IsAuthenticated { get; }
    string? IpAddress { get; }

    bool HasPermission(string permission);
}
