/*
 * SendAsync infers TResult from the command's ICommand<TResult>, so callers get a typed result
 * without naming the handler.
 */
namespace SaudiOperationsCRM.Application.Messaging;

/// <summary>
/// Resolves and executes the handler for a command, wrapped by every registered
/// <see cref="IPipelineBehavior{TCommand,TResult}"/> (logging, authorization, validation, then the transaction).
/// </summary>
public interface IDispatcher
{
    Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default);
}
