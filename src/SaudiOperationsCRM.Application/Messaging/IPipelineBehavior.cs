/*
 * A behavior wraps the next step: it can act before and after awaiting next, or return without
 * calling it at all.
 */
namespace SaudiOperationsCRM.Application.Messaging;

public delegate Task<TResult> RequestHandlerDelegate<TResult>();

public interface IPipelineBehavior<in TCommand, TResult>
{
    Task<TResult> HandleAsync(TCommand command, RequestHandlerDelegate<TResult> next, CancellationToken cancellationToken);
}
