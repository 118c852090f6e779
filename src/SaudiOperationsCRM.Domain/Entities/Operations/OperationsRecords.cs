/*
 * Supporting operational records: the four business divisions with their default tax
 * configuration, the driver and vehicle time reservations written by the resource scheduler, and
 * the status history of bookings.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Operations;

public class BusinessDivision : MasterEntity
{
    public DivisionCode Code { get; set; }
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    /// <summary>Booking number prefix, e.g. RNT, CHF, TRV, HTL.</summary>
    public string Prefix { get; set; } = string.Empty;
    public int DefaultTaxConfigurationId { get; set; }
    public int SortOrder { get; set; }
}

/// <summary>A driver and/or vehicle reserved for one booking (or hotel transfer) over a time window.</summary>
public class ServiceAssignment : AuditableEntity
{
    public int BusinessDivisionId { get; set; }
    public string SourceType { get; set; } = string.Empty;
    public int SourceId { get; set; }
    public string BookingReference { get; set; } = string.Empty;
    public int? DriverId { get; set; }
    public int? VehicleId { get; set; }
    public DateTime StartAt { get; set; }
    public DateTime EndAt { get; set; }
    /// <summary>Released reservations stay stored with IsActive false.</summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>One booking status move, written from BookingStatusChangedEvent.</summary>
public class ServiceStatusHistory : AuditableEntity
{
    public DivisionCode Division { get; set; }
    public string SourceType { get; set; } = string.Empty;
    public int SourceId { get; set; }
    public string BookingReference { get; set; } = string.Empty;
    public BookingStatus? FromStatus { get; set; }
    public BookingStatus ToStatus { get; set; }
    public DateTime ChangedAt { get; set; }
    public string ChangedBy { get; set; } = string.Empty;
    public string? Reason { get; set; }
}
