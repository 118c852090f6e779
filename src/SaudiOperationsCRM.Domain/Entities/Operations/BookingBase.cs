/*
 * The shared booking lifecycle of the four divisions and the shared charge row. InitializeBooking
 * opens a booking as Draft for an active customer; Confirm, Start, Complete and Cancel move it on,
 * each refusing a wrong step with InvalidStatusTransitionException. Every move raises
 * BookingStatusChangedEvent, and completion also raises ServiceCompletedEvent. A completed booking
 * is linked once to the service transaction that bills it.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.DomainEvents;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.Operations;

public abstract class BookingBase : AuditableEntity
{
    public string BookingNumber { get; protected set; } = string.Empty;
    public int CorporateCustomerId { get; protected set; }
    public CorporateCustomer CorporateCustomer { get; protected set; } = null!;
    public BookingStatus Status { get; protected set; }
    public string? CustomerReference { get; set; }
    public string? Notes { get; set; }
    public string? CancellationReason { get; protected set; }
    public DateTime? CompletedAt { get; protected set; }
    public DateTime? CancelledAt { get; protected set; }
    /// <summary>Set once, after completion, to the transaction that bills this booking.</summary>
    public int? ServiceTransactionId { get; protected set; }
    public bool IsDemoData { get; set; }

    public abstract DivisionCode Division { get; }
    /// <summary>Entity name used as the key of status history and resource reservations.</summary>
    public abstract string SourceType { get; }
    public abstract string ServiceType { get; }
    public abstract DateTime ServiceDate { get; }
    public abstract string? ServiceDescription { get; }
    public abstract IEnumerable<BookingChargeBase> BillableCharges { get; }

    /// <summary>Called by the derived Create factories once their own fields are set.</summary>
    protected void InitializeBooking(string bookingNumber, CorporateCustomer customer)
    {
        if (customer.Status != CustomerStatus.Active)
            throw new BusinessRuleException("Booking.CustomerNotActive", $"Customer {customer.NameEn} is not active.");
        BookingNumber = Guard.NotEmpty(bookingNumber, "Booking number");
        CorporateCustomer = customer;
        CorporateCustomerId = customer.Id;
        Status = BookingStatus.Draft;
        RaiseStatusChanged(null, BookingStatus.Draft, null);
    }

    public void Confirm() => MoveTo(BookingStatus.Confirmed, null, BookingStatus.Draft, BookingStatus.CustomerApprovalPending);

    public void Start() => MoveTo(BookingStatus.InProgress, null, BookingStatus.Confirmed);

    /// <summary>Confirmed (hotel, ticketed travel) or InProgress (rental, chauffeur) bookings complete;
    /// the reason, if any, goes with the status change.</summary>
    public void Complete(DateTime utcNow, string? reason = null)
    {
        EnsureStatus(BookingStatus.Completed, BookingStatus.Confirmed, BookingStatus.InProgress);
        EnsureCompletable();
        CompletedAt = utcNow;
        SetStatus(BookingStatus.Completed, reason);
        Raise(new ServiceCompletedEvent(Division, SourceType, BookingNumber));
    }

    public void Cancel(string? reason, DateTime utcNow)
    {
        MoveTo(BookingStatus.Cancelled, reason, BookingStatus.Draft, BookingStatus.CustomerApprovalPending,
            BookingStatus.Confirmed, BookingStatus.InProgress);
        CancellationReason = reason;
        CancelledAt = utcNow;
    }

    public void LinkServiceTransaction(int serviceTransactionId)
    {
        if (ServiceTransactionId is not null)
            throw new DuplicateBillingException($"Booking {BookingNumber} is already linked to a service transaction.");
        ServiceTransactionId = serviceTransactionId;
    }

    /// <summary>Charges and assignments change only while the booking is open.</summary>
    protected void EnsureEditable()
    {
        if (Status is BookingStatus.Completed or BookingStatus.Cancelled)
            throw new BusinessRuleException("Booking.Locked", $"Booking {BookingNumber} is {Status} and cannot be changed.");
    }

    /// <summary>An assignment confirms a booking still in Draft; other open states are kept.</summary>
    protected void MarkAssigned()
    {
        EnsureEditable();
        if (Status == BookingStatus.Draft) MoveTo(BookingStatus.Confirmed, "Driver assigned", BookingStatus.Draft);
    }

    /// <summary>Hook checked by Complete before any change; the default has no extra rule.</summary>
    protected virtual void EnsureCompletable()
    {
    }

    protected void MoveTo(BookingStatus target, string? reason, params BookingStatus[] allowed)
    {
        EnsureStatus(target, allowed);
        SetStatus(target, reason);
    }

    private void SetStatus(BookingStatus target, string? reason)
    {
        var from = Status;
        Status = target;
        RaiseStatusChanged(from, target, reason);
    }

    private void EnsureStatus(BookingStatus target, params BookingStatus[] allowed)
    {
        if (!allowed.Contains(Status))
            throw new InvalidStatusTransitionException(GetType().Name, Status, target);
    }

    private void RaiseStatusChanged(BookingStatus? from, BookingStatus to, string? reason) =>
        Raise(new BookingStatusChangedEvent(Division, SourceType, () => Id, BookingNumber, from, to, reason));
}

/// <summary>One priced charge of a booking; the subclasses only add their booking key.</summary>
public abstract class BookingChargeBase : AuditableEntity
{
    public string ChargeType { get; protected set; } = string.Empty;
    public string Description { get; protected set; } = string.Empty;
    public decimal Quantity { get; protected set; }
    public decimal UnitPrice { get; protected set; }
    public decimal DiscountAmount { get; protected set; }
    /// <summary>Null means the division's default tax configuration applies.</summary>
    public int? TaxConfigurationId { get; protected set; }

    /// <summary>Checks mirror the charge tables: quantity above zero, price and discount not negative,
    /// and the discount not above the rounded line amount.</summary>
    protected static T Create<T>(string chargeType, string description, decimal quantity, decimal unitPrice,
        decimal discount, int? taxConfigurationId) where T : BookingChargeBase, new()
    {
        Guard.Positive(quantity, "Quantity");
        Guard.NotNegative(unitPrice, "Unit price");
        Guard.NotNegative(discount, "Discount");
        if (FinancialRounding.Round(discount) > FinancialRounding.Round(quantity * unitPrice))
            throw new BusinessRuleException("Charge.DiscountExceedsAmount", "Discount cannot exceed the charge amount.");

        return new T
        {
            ChargeType = Guard.NotEmpty(chargeType, "Charge type"),
            Description = Guard.NotEmpty(description, "Description"),
            Quantity = quantity,
            UnitPrice = unitPrice,
            DiscountAmount = discount,
            TaxConfigurationId = taxConfigurationId,
        };
    }
}
