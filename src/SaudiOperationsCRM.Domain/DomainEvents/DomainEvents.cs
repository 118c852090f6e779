/*
 * Defines the booking events raised by domain entities, each stamped with the UTC time at which
 * the record is created. BookingStatusChangedEvent carries the source id as a Func<int>, so the id
 * is read only when a consumer invokes the delegate; ServiceCompletedEvent accompanies it on
 * completion.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.DomainEvents;

public abstract record DomainEventBase : IDomainEvent
{
    /// <summary>
    /// Set at construction unless an object initializer supplies another value.
    /// </summary>
    public DateTime OccurredAt { get; init; } = DateTime.UtcNow;
}

/// <summary>
/// Raised whenever any operational booking moves between lifecycle statuses. Contract confirmation,
/// completion and every timeline event downstream are driven by this single event regardless of the
/// originating division.
/// </summary>
public sealed record BookingStatusChangedEvent(
    DivisionCode Division, string SourceType, Func<int> SourceId, string BookingReference,
    BookingStatus? FromStatus, BookingStatus ToStatus, string? Reason) : DomainEventBase;

/// <summary>
/// Raised when a booking completes — downstream consumers recalculate contract consumption and take
/// any completion action. Additive: <see cref="BookingStatusChangedEvent"/> is raised alongside it.
/// </summary>
public sealed record ServiceCompletedEvent(
    DivisionCode Division, string SourceType, string BookingReference) : DomainEventBase;
