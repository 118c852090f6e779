/*
 * Sends a command to its handler through every registered pipeline behavior. SendAsync uses
 * reflection to build a wrapper closed over the command's runtime type and the result type. The
 * handler and behaviors can then be resolved from the container by their exact generic interfaces.
 * The wrapper folds the behaviors into a chain of delegates that ends in the handler, then starts
 * the chain.
 */
using Microsoft.Extensions.DependencyInjection;

namespace SaudiOperationsCRM.Application.Messaging;

/// <summary>Reflection-bridged mediator. The typed <see cref="HandlerWrapper{TCommand,TResult}"/>
/// closes over the concrete command type so the pipeline keeps its static <c>TCommand</c>
/// contract — every IPipelineBehavior still sees the exact command it was authored against.</summary>
public sealed class Dispatcher : IDispatcher
{
    private readonly IServiceProvider _sp;
    public Dispatcher(IServiceProvider services) => _sp = services;

    public Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The command's runtime type is used because the caller's static type is only
        // ICommand<TResult>. A new wrapper instance is created on every send.
        var wrapper = (HandlerWrapperBase<TResult>)Activator.CreateInstance(
            typeof(HandlerWrapper<,>).MakeGenericType(command.GetType(), typeof(TResult)))!;
        return wrapper.HandleAsync(command, _sp, cancellationToken);
    }

    private abstract class HandlerWrapperBase<TResult>
    {
        public abstract Task<TResult> HandleAsync(object command, IServiceProvider services, CancellationToken ct);
    }

    private sealed class HandlerWrapper<TCommand, TResult> : HandlerWrapperBase<TResult>
        where TCommand : ICommand<TResult>
    {
        public override Task<TResult> HandleAsync(object command, IServiceProvider services, CancellationToken ct)
        {
            var typed = (TCommand)command;
            // This throws if no handler is registered for this exact command type, while behaviors
            // are optional.
            var handler = services.GetRequiredService<ICommandHandler<TCommand, TResult>>();

            RequestHandlerDelegate<TResult> terminal = () => handler.HandleAsync(typed, ct);

            // Wrap in reverse registration order so the first-registered behavior runs outermost.
            foreach (var behavior in services.GetServices<IPipelineBehavior<TCommand, TResult>>().Reverse())
            {
                // The copy is needed because the lambda captures the variable: capturing terminal
                // directly would make each behavior call itself. For example, behaviors A then B
                // are reversed to B, A, which gives A(B(handler)).
                var next = terminal;
                terminal = () => behavior.HandleAsync(typed, next, ct);
            }
            return terminal();
        }
    }
}
