/*
 * Models drivers and chauffeur bookings. Create validates the inputs and seeds each booking with
 * one base charge, priced by the hour or by the day. Assign later attaches a driver and a vehicle
 * after checking the driver's status, the licence against the pickup date and the vehicle's
 * status. It deactivates any earlier pairing so that only the newest stays active. Completing a
 * booking requires an active assignment. The booking's charge list is what it exposes for billing.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using System.ComponentModel.DataAnnotations.Schema;

namespace SaudiOperationsCRM.Domain.Entities.Chauffeur;

public class Driver : MasterEntity, IConcurrencyAware
{
    public string EmployeeCode { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string Mobile { get; set; } = string.Empty;
    public string Nationality { get; set; } = "SA";
    public string LicenseNumber { get; set; } = string.Empty;
    public string LicenseType { get; set; } = "Private";
    public DateOnly LicenseExpiry { get; set; }
    public DriverStatus Status { get; set; } = DriverStatus.Available;
    public string? Languages { get; set; }
    public bool IsDemoData { get; set; }
    /// <summary>
    /// A fresh Guid is generated for every new instance.
    /// </summary>
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Only the date part is compared, so a licence that expires on the service date itself still
    /// passes, because only an expiry strictly before that date throws.
    /// </summary>
    public void EnsureAssignable(DateOnly serviceDate)
    {
        // Only these two statuses block assignment; any other status, including the default
        // Available, passes this check.
        if (Status is DriverStatus.Inactive or DriverStatus.OnLeave)
        {
            throw new BusinessRuleException("Driver.Unavailable", $"Driver {NameEn} is {Status}.");
        }

        if (LicenseExpiry < serviceDate)
        {
            throw new BusinessRuleException("Driver.LicenseExpired", $"Driver {NameEn}'s licence expires before the service date.");
        }
    }
}

public class ChauffeurBooking : BookingBase
{
    public const string Source = "ChauffeurBooking";

    public string PassengerName { get; private set; } = string.Empty;
    public string? PassengerMobile { get; private set; }
    public int PassengerCount { get; private set; } = 1;
    public string PickupLocation { get; private set; } = string.Empty;
    public string DropoffLocation { get; private set; } = string.Empty;
    public DateTime PickupAt { get; private set; }
    public decimal DurationHours { get; private set; }
    public ChauffeurServiceBasis ServiceBasis { get; private set; }
    public decimal Rate { get; private set; }
    /// <summary>
    /// Assignments build up as history, and after Assign at most one of them has IsActive set.
    /// </summary>
    public List<ChauffeurAssignment> Assignments { get; private set; } = [];
    public List<ChauffeurCharge> Charges { get; private set; } = [];

    public override DivisionCode Division => DivisionCode.Chauffeur;
    public override string SourceType => Source;
    public override string ServiceType => $"Chauffeur ({ServiceBasis})";
    public override DateTime ServiceDate => PickupAt;
    public override string ServiceDescription => $"{PassengerName} · {PickupLocation} → {DropoffLocation}";

    [NotMapped]
    public override IEnumerable<BookingChargeBase> BillableCharges => Charges;

    /// <summary>
    /// Returns the first active entry, or null when the booking has never been assigned.
    /// </summary>
    public ChauffeurAssignment? ActiveAssignment => Assignments.FirstOrDefault(a => a.IsActive);

    private ChauffeurBooking() { }

    public static ChauffeurBooking Create(
        string bookingNumber,
        CorporateCustomer customer,
        string passengerName,
        string? passengerMobile,
        int passengerCount,
        string pickup,
        string dropoff,
        DateTime pickupAt,
        ChauffeurServiceBasis basis,
        decimal durationHours,
        decimal rate,
        decimal discount)
    {
        // All checks run before the object is built, so invalid input never yields a partial
        // booking.
        Guard.Positive(durationHours, "Duration");
        Guard.Positive(rate, "Rate");
        if (passengerCount < 1)
        {
            throw new BusinessRuleException("Chauffeur.Passengers", "At least one passenger is required.");
        }

        var booking = new ChauffeurBooking
        {
            PassengerName = Guard.NotEmpty(passengerName, "Passenger name"),
            PassengerMobile = passengerMobile,
            PassengerCount = passengerCount,
            PickupLocation = Guard.NotEmpty(pickup, "Pickup location"),
            DropoffLocation = Guard.NotEmpty(dropoff, "Drop-off location"),
            PickupAt = pickupAt,
            ServiceBasis = basis,
            DurationHours = durationHours,
            Rate = rate,
        };
        // Called only after the passenger and route fields have been set.
        booking.InitializeBooking(bookingNumber, customer);

        // Hourly bills the hours as given, so 5.5 hours gives 5.5. Any other basis bills whole
        // days, rounded up: 30 hours gives 30/24 = 1.25, which becomes 2, and 24 hours gives
        // exactly 1.
        var quantity = basis == ChauffeurServiceBasis.Hourly ? durationHours : Math.Ceiling(durationHours / 24m);
        var chargeType = basis == ChauffeurServiceBasis.Hourly ? "HOURLY" : "DAILY";
        // The discount passed to Create applies only to this first charge, and it carries no tax
        // configuration id.
        booking.Charges.Add(ChauffeurCharge.New(chargeType, $"{basis} chauffeur service", quantity, rate, discount, null));

        return booking;
    }

    public ChauffeurAssignment Assign(Driver driver, Vehicle vehicle, DateTime utcNow)
    {
        EnsureEditable();
        // The licence is checked against the pickup day, not against EstimatedEndAt.
        driver.EnsureAssignable(DateOnly.FromDateTime(PickupAt));

        if (vehicle.Status is VehicleStatus.OutOfService or VehicleStatus.Sold)
        {
            throw new BusinessRuleException("Vehicle.Unavailable", $"Vehicle {vehicle.PlateNumber} is {vehicle.Status}.");
        }

        // Earlier pairings are switched off before the new one is added, so ActiveAssignment
        // returns the newly created assignment.
        foreach (var active in Assignments.Where(a => a.IsActive))
        {
            active.IsActive = false;
        }

        var assignment = new ChauffeurAssignment
        {
            DriverId = driver.Id,
            Driver = driver,
            VehicleId = vehicle.Id,
            Vehicle = vehicle,
            AssignedAt = utcNow,
            IsActive = true,
        };
        Assignments.Add(assignment);
        MarkAssigned();

        return assignment;
    }

    public ChauffeurCharge AddCharge(string chargeType, string description, decimal quantity, decimal unitPrice, decimal discount = 0, int? taxConfigurationId = null)
    {
        EnsureEditable();
        var charge = ChauffeurCharge.New(chargeType, description, quantity, unitPrice, discount, taxConfigurationId);
        Charges.Add(charge);

        return charge;
    }

    /// <summary>
    /// This is the hook behind completion. A booking that has no active driver-and-vehicle pairing
    /// cannot complete.
    /// </summary>
    protected override void EnsureCompletable()
    {
        if (ActiveAssignment is null)
        {
            throw new BusinessRuleException("Chauffeur.NotAssigned", "Assign a driver and vehicle before completing the service.");
        }
    }

    /// <summary>
    /// Decimal hours become a double offset, so a 10:00 pickup with 2.5 hours ends at 12:30.
    /// </summary>
    public DateTime EstimatedEndAt => PickupAt.AddHours((double)DurationHours);
}

/// <summary>
/// One driver-and-vehicle pairing for a booking. Replaced pairings stay stored with IsActive set to
/// false.
/// </summary>
public class ChauffeurAssignment : AuditableEntity
{
    public int ChauffeurBookingId { get; set; }
    public int DriverId { get; set; }
    public Driver Driver { get; set; } = null!;
    public int VehicleId { get; set; }
    public Vehicle Vehicle { get; set; } = null!;
    public DateTime AssignedAt { get; set; }
    public bool IsActive { get; set; }
}

public class ChauffeurCharge : BookingChargeBase
{
    public int ChauffeurBookingId { get; set; }

    /// <summary>
    /// Internal factory that forwards every argument to the base class's generic Create.
    /// </summary>
    internal static ChauffeurCharge New(string type, string description, decimal qty, decimal price, decimal discount, int? taxId)
        => Create<ChauffeurCharge>(type, description, qty, price, discount, taxId);
}
