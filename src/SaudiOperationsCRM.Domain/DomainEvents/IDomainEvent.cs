/*
 * The marker every domain event implements, and the billing event raised when an invoice is issued.
 */
namespace SaudiOperationsCRM.Domain.DomainEvents;

public interface IDomainEvent
{
    DateTime OccurredAt { get; }
}

/// <summary>Raised by Invoice.Issue once the number, dates and status are set.</summary>
public sealed record InvoiceIssuedEvent(Guid Uuid, string InvoiceNumber, decimal GrandTotal) : DomainEventBase;
