/*
 * One handler per command type. It is contravariant in TCommand and returns the result type the
 * command declares.
 */
namespace SaudiOperationsCRM.Application.Messaging;

public interface ICommandHandler<in TCommand, TResult> where TCommand : ICommand<TResult>
{
    Task<TResult> HandleAsync(TCommand command, CancellationToken cancellationToken);
}
