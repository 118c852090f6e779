namespace SaudiOperationsCRM.Application.Messaging;

/// <summary>Marker interface for commands carrying a result.</summary>
public interface ICommand<TResult>;
