/*
 * Marks a read-only request sent through the dispatcher; it passes the pipeline without a transaction.
 */
namespace SaudiOperationsCRM.Application.Messaging;

/// <summary>A request that reads and returns data without changing it.</summary>
public interface IQuery<TResult> : ICommand<TResult>;
