/*
 * Base classes shared by every entity: BaseEntity carries the key and collects domain events until
 * the persistence layer dispatches them; AuditableEntity adds the creation, update and soft-delete
 * stamps that the DbContext fills; MasterEntity adds the IsActive flag of master data; and
 * IConcurrencyAware marks entities whose ConcurrencyStamp guards against lost updates.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SaudiOperationsCRM.Domain.DomainEvents;

namespace SaudiOperationsCRM.Domain.Common;

public abstract class BaseEntity
{
    private readonly List<IDomainEvent> _domainEvents = [];

    public int Id { get; set; }

    /// <summary>Events raised since the last dispatch, in the order they were raised.</summary>
    [NotMapped]
    public IReadOnlyCollection<IDomainEvent> DomainEvents => _domainEvents.AsReadOnly();

    public void ClearDomainEvents() => _domainEvents.Clear();

    protected void Raise(IDomainEvent domainEvent) => _domainEvents.Add(domainEvent);
}

public abstract class AuditableEntity : BaseEntity
{
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
    /// <summary>Soft delete: deleted rows stay stored and are hidden by query filters.</summary>
    public bool IsDeleted { get; set; }
}

public abstract class MasterEntity : AuditableEntity
{
    public bool IsActive { get; set; } = true;
}

/// <summary>Entities whose updates are checked against a concurrency token.</summary>
public interface IConcurrencyAware
{
    Guid ConcurrencyStamp { get; set; }
}
