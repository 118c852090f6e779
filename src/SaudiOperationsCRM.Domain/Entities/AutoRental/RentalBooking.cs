/*
 * Models a vehicle rental booking from creation to vehicle return. Create checks dates and vehicle
 * status, fixes the rate, derives days and billable units, and adds one RENTAL base charge;
 * AddCharge appends extra charges while EnsureEditable allows. IssueAgreement records the handover
 * once the booking has left Draft, and RecordReturn completes that same agreement with return
 * readings, so the two must run in that order.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using System.ComponentModel.DataAnnotations.Schema;

namespace SaudiOperationsCRM.Domain.Entities.AutoRental;

public class RentalBooking : BookingBase
{
    public int VehicleId { get; private set; }
    public Vehicle Vehicle { get; private set; } = null!;
    public DateTime StartAt { get; private set; }
    public DateTime EndAt { get; private set; }
    public RentalRateType RateType { get; private set; }
    public decimal RateAmount { get; private set; }
    public int DurationDays { get; private set; }
    public int BillableUnits { get; private set; }
    public string PickupLocation { get; private set; } = string.Empty;
    public string DropoffLocation { get; private set; } = string.Empty;

    public List<RentalBookingCharge> Charges { get; private set; } = new();
    public RentalAgreement? Agreement { get; private set; }

    public override DivisionCode Division => DivisionCode.AutoRental;
    public const string Source = "RentalBooking";
    public const string BaseChargeType = "RENTAL";

    public override string SourceType => Source;
    public override string ServiceType => $"Auto Rental ({RateType})";
    public override DateTime ServiceDate => StartAt;
    /// <summary>
    /// Falls back to the word Vehicle when the Vehicle navigation is not loaded.
    /// </summary>
    public override string? ServiceDescription =>
        $"{Vehicle?.DisplayName ?? "Vehicle"} · {PickupLocation} → {DropoffLocation} · {DurationDays} day(s)";

    /// <summary>
    /// Re-exposes Charges as the shared base charge type for billing code; not mapped, because
    /// Charges already holds the stored rows.
    /// </summary>
    [NotMapped]
    public override IEnumerable<BookingChargeBase> BillableCharges => Charges;

    private RentalBooking()
    {
    }

    public static RentalBooking Create(string bookingNumber,
        CorporateCustomer customer, Vehicle vehicle, string pickup, string dropoff,
        DateTime startAt, DateTime endAt, RentalRateType rateType, decimal? negotiatedRate, decimal discount)
    {
        // An end equal to the start is rejected too, so every booking spans a positive interval.
        if (endAt <= startAt)
        {
            throw new BusinessRuleException("Rental.Dates", "Rental end must be after rental start.");
        }
        if (vehicle.Status is VehicleStatus.OutOfService or VehicleStatus.Sold)
        {
            throw new BusinessRuleException("Rental.VehicleUnavailable",
                $"Vehicle {vehicle.PlateNumber} is {vehicle.Status}.");
        }

        // A negotiated rate replaces the vehicle's rate outright; otherwise Vehicle.RateFor
        // applies the vehicle override, then the category tariff.
        var booking = new RentalBooking
        {
            VehicleId = vehicle.Id,
            Vehicle = vehicle,
            PickupLocation = Guard.NotEmpty(pickup, "Pickup location"),
            DropoffLocation = Guard.NotEmpty(dropoff, "Drop-off location"),
            StartAt = startAt,
            EndAt = endAt,
            RateType = rateType,
            RateAmount = negotiatedRate ?? vehicle.RateFor(rateType),
        };
        Guard.Positive(booking.RateAmount, "Rental rate");

        booking.InitializeBooking(bookingNumber, customer);
        // Example: a 240-hour Weekly rental at 5800 gives 10 days, ceil(10/7) = 2 units, and a
        // base charge of quantity 2 at 5800 with the given discount.
        booking.DurationDays = CalculateDays(startAt, endAt);
        booking.BillableUnits = CalculateUnits(booking.DurationDays, rateType);
        booking.Charges.Add(RentalBookingCharge.New(BaseChargeType,
            $"{rateType} rental – {vehicle.DisplayName}",
            booking.BillableUnits, booking.RateAmount, discount, null));
        return booking;
    }

    /// <summary>
    /// Example: 49 hours gives 49/24 ≈ 2.04, rounded up to 3 days; Math.Max keeps the result at 1
    /// or more.
    /// </summary>
    public static int CalculateDays(DateTime start, DateTime end) =>
        Math.Max(1, (int)Math.Ceiling((end - start).TotalHours / 24d));   // any part of a day counts as a day

    /// <summary>
    /// Rounds up to whole periods: 10 days weekly is 2 units, 31 days monthly is 2 units, and an
    /// unrecognised type bills per day.
    /// </summary>
    public static int CalculateUnits(int days, RentalRateType type) => type switch
    {
        RentalRateType.Daily => days,
        RentalRateType.Weekly => (int)Math.Ceiling(days / 7d),
        RentalRateType.Monthly => (int)Math.Ceiling(days / 30d),
        _ => days
    };

    public RentalBookingCharge AddCharge(string chargeType, string description, decimal quantity, decimal unitPrice,
        decimal discount, int? taxConfigurationId = null)
    {
        // Runs first, so a charge is added only when EnsureEditable returns without throwing.
        EnsureEditable();
        var charge = RentalBookingCharge.New(chargeType, description, quantity, unitPrice, discount, taxConfigurationId);
        Charges.Add(charge);
        return charge;
    }

    public RentalAgreement IssueAgreement(string agreementNumber, int odometerOut, int fuelLevelOutPercent,
        string terms, DateTime utcNow)
    {
        // A booking carries at most one agreement; a second issue is rejected.
        if (Agreement != null)
        {
            throw new BusinessRuleException("Rental.AgreementExists", "A rental agreement already exists for this booking.");
        }
        // Every status other than Draft and Cancelled is accepted here.
        if (Status is BookingStatus.Draft or BookingStatus.Cancelled)
        {
            throw new BusinessRuleException("Rental.AgreementStatus", "Confirm the booking before issuing the agreement.");
        }

        Agreement = new RentalAgreement
        {
            AgreementNumber = agreementNumber,
            OdometerOut = odometerOut,
            FuelLevelOutPercent = fuelLevelOutPercent,
            Terms = terms,
            SignedAt = utcNow,
        };
        return Agreement;
    }

    /// <summary>
    /// Each call overwrites the return readings on the existing agreement.
    /// </summary>
    public void RecordReturn(int odometerIn, int fuelLevelInPercent)
    {
        if (Agreement == null)
        {
            throw new BusinessRuleException("Rental.NoAgreement", "No rental agreement to close.");
        }
        // Equal readings are allowed, covering a vehicle returned without being driven.
        if (odometerIn < Agreement.OdometerOut)
        {
            throw new BusinessRuleException("Rental.Odometer", "Return odometer cannot be lower than pickup odometer.");
        }
        Agreement.OdometerIn = odometerIn;
        Agreement.FuelLevelInPercent = fuelLevelInPercent;
    }
}

public class RentalBookingCharge : BookingChargeBase
{
    public int RentalBookingId { get; set; }

    /// <summary>
    /// Builds charges through the shared generic Create of BookingChargeBase, used both for the
    /// base charge and for AddCharge.
    /// </summary>
    internal static RentalBookingCharge New(string type, string description, decimal qty, decimal price, decimal discount, int? taxId)
        => Create<RentalBookingCharge>(type, description, qty, price, discount, taxId);
}

public class RentalAgreement : AuditableEntity
{
    public int RentalBookingId { get; set; }
    public string AgreementNumber { get; set; } = string.Empty;
    public DateTime SignedAt { get; set; }
    public int OdometerOut { get; set; }
    /// <summary>
    /// Null until RecordReturn stores the return readings.
    /// </summary>
    public int? OdometerIn { get; set; }
    public int FuelLevelOutPercent { get; set; }
    public int? FuelLevelInPercent { get; set; }
    public string Terms { get; set; } = string.Empty;
}
