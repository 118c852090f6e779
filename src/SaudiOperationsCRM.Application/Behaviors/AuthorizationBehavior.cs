/*
 * Declares RequirePermissionAttribute for command classes, and a pipeline step that checks each
 * such attribute against the current user before the rest of the pipeline runs.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Behaviors;

/// <summary>
/// AllowMultiple defaults to false, so a class carries at most one; inherit: true below also reads
/// it from a base class.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequirePermissionAttribute : Attribute
{
    public RequirePermissionAttribute(string permission) => Permission = permission;
    public string Permission { get; }
}

public sealed class AuthorizationBehavior<TCommand, TResult> : IPipelineBehavior<TCommand, TResult>
{
    private readonly ICurrentUser _user;

    public AuthorizationBehavior(ICurrentUser user) => _user = user;

    public Task<TResult> HandleAsync(TCommand command, RequestHandlerDelegate<TResult> next, CancellationToken cancellationToken)
    {
        // A command without the attribute passes with no check.
        foreach (var attribute in typeof(TCommand).GetCustomAttributes(typeof(RequirePermissionAttribute), inherit: true).Cast<RequirePermissionAttribute>())
        {
            if (!_user.HasPermission(attribute.Permission))
            {
                // Stops at the first permission the user lacks, naming it in the message.
                throw new ForbiddenAccessException(attribute.Permission);
            }
        }

        return next();
    }
}
