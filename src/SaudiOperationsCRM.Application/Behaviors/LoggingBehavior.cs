/*
 * Pipeline step that times each command and logs its outcome with the current user's name:
 * information on success, a warning for domain or validation rejections, and an error with the
 * exception for anything else. It always rethrows, so it records outcomes but never alters a
 * result or an exception.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Application.Behaviors;

public sealed class LoggingBehavior<TCommand, TResult> : IPipelineBehavior<TCommand, TResult>
{
    private readonly ILogger<LoggingBehavior<TCommand, TResult>> _logger;
    private readonly ICurrentUser _user;

    public LoggingBehavior(ILogger<LoggingBehavior<TCommand, TResult>> logger, ICurrentUser user)
    {
        _logger = logger;
        _user = user;
    }

    public async Task<TResult> HandleAsync(TCommand command, RequestHandlerDelegate<TResult> next, CancellationToken cancellationToken)
    {
        // Uses the type's short name, so commands of the same name in different namespaces log
        // alike.
        var name = typeof(TCommand).Name;
        // Elapsed covers the time spent in next().
        var sw = Stopwatch.StartNew();

        try
        {
            var result = await next();
            _logger.LogInformation("Handled {Request} for {User} in {Elapsed} ms",
                name, _user.UserName, sw.ElapsedMilliseconds);
            return result;
        }
        catch (Exception ex) when (ex is DomainException or ValidationFailedException)
        {
            // Expected business outcomes – reads as normal user error, not an incident.
            _logger.LogWarning("Rejected {Request} for {User}: {Reason}", name, _user.UserName, ex.Message);
            // Rethrows with the original stack trace; this warning records only the message, not
            // the exception or elapsed time.
            throw;
        }
        catch (Exception ex)
        {
            // Everything else, including NotFoundException and ForbiddenAccessException from this
            // layer, is logged as an error with its stack trace.
            _logger.LogError(ex, "Failed {Request} for {User} after {Elapsed} ms",
                name, _user.UserName, sw.ElapsedMilliseconds);
            throw;
        }
    }
}
