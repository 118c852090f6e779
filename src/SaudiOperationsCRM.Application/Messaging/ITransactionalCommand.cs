/*
 * Marks a command that TransactionBehavior runs inside one unit-of-work transaction.
 */
namespace SaudiOperationsCRM.Application.Messaging;

/// <summary>A command whose handler runs inside a database transaction.</summary>
public interface ITransactionalCommand<TResult> : ICommand<TResult>;
