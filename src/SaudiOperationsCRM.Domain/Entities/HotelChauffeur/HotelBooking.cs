/*
 * Hotel chauffeur division: partner hotels and their guest-transfer bookings. A booking holds
 * guests and transfers; each transfer adds one charge at its price. ConfirmWith records the hotel's
 * confirmation number, and AssignTransfer gives a transfer its driver and vehicle after the same
 * checks a chauffeur assignment runs.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.HotelChauffeur;

public class Hotel : MasterEntity
{
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string? City { get; set; }
    public string? District { get; set; }
    public string? Address { get; set; }
    public string? ContactPerson { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public int StarRating { get; set; }
    /// <summary>The corporate account billed when a booking names no other customer.</summary>
    public int? CorporateCustomerId { get; set; }
    public CorporateCustomer? CorporateCustomer { get; set; }
    public bool IsDemoData { get; set; }
}

public class HotelBooking : BookingBase
{
    /// <summary>
    /// Returned as SourceType. ServiceTransaction.Create copies it into the transaction's
    /// SourceType and SourceId key pair.
    /// </summary>
    public const string Source = "HotelBooking";
    /// <summary>
    /// The charge type of every charge AddTransfer creates; AddCharge accepts any other type.
    /// </summary>
    public const string TransferChargeType = "TRANSFER";

    public int HotelId { get; private set; }
    public Hotel Hotel { get; private set; } = null!;
    public string? ConfirmationNumber { get; private set; }
    public List<HotelGuest> Guests { get; private set; } = [];
    public List<HotelTransfer> Transfers { get; private set; } = [];
    public List<HotelChauffeurCharge> Charges { get; private set; } = [];

    public override DivisionCode Division => DivisionCode.HotelChauffeur;
    public override string SourceType => Source;
    public override string ServiceType => "Hotel chauffeur";
    /// <summary>The earliest transfer; the booking's creation stamp when no transfer is loaded.</summary>
    public override DateTime ServiceDate => Transfers.Count > 0 ? Transfers.Min(t => t.ScheduledAt) : CreatedAt;
    /// <summary>
    /// Falls back to the word Hotel when the navigation is not loaded. Example: a hotel named X
    /// with three loaded transfers gives "X · 3 transfer(s)". ServiceTransaction.Create uses this
    /// text as the transaction description.
    /// </summary>
    public override string? ServiceDescription => $"{Hotel?.NameEn ?? "Hotel"} · {Transfers.Count} transfer(s)";
    /// <summary>
    /// BillableCharges is the Charges list seen through the base type, so it has no storage of its
    /// own.
    /// </summary>
    [NotMapped]
    public override IEnumerable<BookingChargeBase> BillableCharges => Charges;

    private HotelBooking() { }

    /// <summary>
    /// The hotel's Id, its navigation and the reference are set first. InitializeBooking then
    /// refuses a customer who is not Active, sets Draft and raises the first status-changed event
    /// with no previous status.
    /// </summary>
    public static HotelBooking Create(string bookingNumber, CorporateCustomer customer, Hotel hotel, string? customerReference)
    {
        var booking = new HotelBooking { HotelId = hotel.Id, Hotel = hotel, CustomerReference = customerReference };
        booking.InitializeBooking(bookingNumber, customer);
        return booking;
    }

    /// <summary>
    /// Guests are only added to the list; a guest links to a transfer only when passed to
    /// AddTransfer.
    /// </summary>
    public HotelGuest AddGuest(string fullName, string? mobile, string? roomNumber, string? referenceNumber)
    {
        EnsureEditable();
        var guest = new HotelGuest
        {
            FullName = Guard.NotEmpty(fullName, "Guest name"), Mobile = mobile, RoomNumber = roomNumber, ReferenceNumber = referenceNumber,
        };
        Guests.Add(guest);
        return guest;
    }

    /// <summary>Adds the transfer and its charge: quantity 1 at the transfer price.</summary>
    public HotelTransfer AddTransfer(HotelTransferType type, string pickupLocation, string dropoffLocation,
        DateTime scheduledAt, string? flightNumber, decimal price, HotelGuest? guest)
    {
        // Runs before any change, so a completed or cancelled booking gets neither the transfer
        // nor its charge.
        EnsureEditable();
        var transfer = new HotelTransfer
        {
            TransferType = type,
            PickupLocation = Guard.NotEmpty(pickupLocation, "Pickup location"),
            DropoffLocation = Guard.NotEmpty(dropoffLocation, "Drop-off location"),
            ScheduledAt = scheduledAt,
            FlightNumber = flightNumber,
            Price = Guard.NotNegative(price, "Transfer price"),
            Guest = guest,
            Status = BookingStatus.Draft,
        };
        Transfers.Add(transfer);

        // This cannot throw after the transfer is already in the list: quantity is 1, the price
        // passed the guard, the discount is 0, and type and description are non-empty. Example: a
        // transfer priced 250 yields one charge of 1 × 250 with no discount and no tax
        // configuration id.
        var charge = HotelChauffeurCharge.New(TransferChargeType, $"{type} transfer – {transfer.PickupLocation} → {transfer.DropoffLocation}",
            1, price, 0m, null);
        // Links the charge to its transfer through the navigation only; HotelTransferId is not set
        // here.
        charge.HotelTransfer = transfer;
        Charges.Add(charge);
        return transfer;
    }

    /// <summary>
    /// Create&lt;T&gt; validates quantity, price and discount, and a discount above the rounded
    /// line amount throws. Example: 2 × 50 with a discount of 120 is refused.
    /// </summary>
    public HotelChauffeurCharge AddCharge(string chargeType, string description, decimal quantity, decimal unitPrice,
        decimal discount = 0, int? taxConfigurationId = null)
    {
        EnsureEditable();
        var charge = HotelChauffeurCharge.New(chargeType, description, quantity, unitPrice, discount, taxConfigurationId);
        Charges.Add(charge);
        return charge;
    }

    public void ConfirmWith(string confirmationNumber, DateTime utcNow)
    {
        // The number is checked before MoveTo and stored only after the move succeeds, so a failed
        // call changes neither the status nor ConfirmationNumber.
        var number = Guard.NotEmpty(confirmationNumber, "Confirmation number");
        // The status-change reason records the number and utcNow in the universal sortable (u)
        // format.
        MoveTo(BookingStatus.Confirmed, $"Hotel confirmation {number} at {utcNow:u}", BookingStatus.Draft, BookingStatus.CustomerApprovalPending);
        ConfirmationNumber = number;
    }

    /// <summary>Same checks as a chauffeur assignment: driver status and licence on the transfer
    /// date, and a vehicle still in service.</summary>
    public void AssignTransfer(HotelTransfer transfer, Driver driver, Vehicle vehicle)
    {
        EnsureEditable();
        // Membership is checked against the Transfers list as loaded in this booking.
        if (!Transfers.Contains(transfer))
            throw new BusinessRuleException("Hotel.TransferNotInBooking", $"The transfer does not belong to booking {BookingNumber}.");
        // The driver is checked against the transfer's calendar date, taken from ScheduledAt with
        // the time dropped.
        driver.EnsureAssignable(DateOnly.FromDateTime(transfer.ScheduledAt));
        // Only these two vehicle statuses are refused here; any other status passes.
        if (vehicle.Status is VehicleStatus.OutOfService or VehicleStatus.Sold)
            throw new BusinessRuleException("Vehicle.Unavailable", $"Vehicle {vehicle.PlateNumber} is {vehicle.Status}.");

        // Assigning again overwrites the previous driver and vehicle; the ids and navigations are
        // set together.
        transfer.DriverId = driver.Id;
        transfer.Driver = driver;
        transfer.VehicleId = vehicle.Id;
        transfer.Vehicle = vehicle;
        // The transfer becomes Confirmed whatever open status the booking has; MarkAssigned then
        // confirms the booking only if it is still Draft.
        transfer.Status = BookingStatus.Confirmed;
        MarkAssigned();
    }
}

public class HotelGuest : AuditableEntity
{
    public int HotelBookingId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string? Mobile { get; set; }
    public string? RoomNumber { get; set; }
    public string? ReferenceNumber { get; set; }
}

/// <summary>One airport or hotel run; Draft until a driver and vehicle are assigned.</summary>
public class HotelTransfer : AuditableEntity
{
    public int HotelBookingId { get; set; }
    public HotelTransferType TransferType { get; set; }
    public string PickupLocation { get; set; } = string.Empty;
    public string DropoffLocation { get; set; } = string.Empty;
    public DateTime ScheduledAt { get; set; }
    public string? FlightNumber { get; set; }
    public decimal Price { get; set; }
    /// <summary>
    /// Draft from AddTransfer, Confirmed after AssignTransfer.
    /// </summary>
    public BookingStatus Status { get; set; }
    /// <summary>
    /// AddTransfer sets only the Guest navigation, not this id.
    /// </summary>
    public int? HotelGuestId { get; set; }
    public HotelGuest? Guest { get; set; }
    public int? DriverId { get; set; }
    public Driver? Driver { get; set; }
    public int? VehicleId { get; set; }
    public Vehicle? Vehicle { get; set; }
}

public class HotelChauffeurCharge : BookingChargeBase
{
    public int HotelBookingId { get; set; }
    /// <summary>Set on the charge a transfer adds.</summary>
    public int? HotelTransferId { get; set; }
    public HotelTransfer? HotelTransfer { get; set; }

    /// <summary>
    /// An internal bridge to the protected Create&lt;T&gt;, so HotelBooking can build charges with
    /// the shared checks.
    /// </summary>
    internal static HotelChauffeurCharge New(string type, string description, decimal qty, decimal price, decimal discount, int? taxId)
        => Create<HotelChauffeurCharge>(type, description, qty, price, discount, taxId);
}
