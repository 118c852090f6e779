/*
 * Pipeline step that runs commands implementing ITransactionalCommand<> inside a unit-of-work
 * transaction and lets every other request through unchanged.
 */
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Behaviors;

/// <summary>
/// Wraps commands marked as transactional in a database transaction;
/// all other requests pass straight through.
/// </summary>
public sealed class TransactionBehavior<TCommand, TResult> : IPipelineBehavior<TCommand, TResult>
{
    private readonly IUnitOfWork _unitOfWork;

    public TransactionBehavior(IUnitOfWork unitOfWork) => _unitOfWork = unitOfWork;

    public Task<TResult> HandleAsync(TCommand command, RequestHandlerDelegate<TResult> next, CancellationToken cancellationToken)
    {
        // Checks by reflection on every call; implementing the generic interface with any type
        // argument counts.
        var isCommand = typeof(TCommand).GetInterfaces()
            .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ITransactionalCommand<>));

        return isCommand
            ? _unitOfWork.ExecuteInTransactionAsync(_ => next(), cancellationToken)
            : next();
    }
}
