/*
 * Travel division: airlines and travel bookings (PNR files) with passengers, flight segments and
 * charges. A travel booking needs no separate confirmation: MarkTicketed confirms it and makes it
 * completable. CancelWithFee completes the booking with the fee added as a charge when a fee is
 * billable, and then bills that fee alone, otherwise cancels it; RequestRefund records a refund request.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.Travel;

public class Airline : MasterEntity
{
    public string IataCode { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string? CountryCode { get; set; }
}

public class TravelBooking : BookingBase
{
    public const string Source = "TravelBooking";
    public const string CancellationFeeType = "CANCELLATION_FEE";

    public string Pnr { get; private set; } = string.Empty;
    public TripType TripType { get; private set; }
    public DateTime? TicketedAt { get; private set; }
    public RefundStatus RefundStatus { get; private set; }
    public decimal RefundAmount { get; private set; }
    public string? RefundReference { get; private set; }
    public List<TravelPassenger> Passengers { get; private set; } = [];
    public List<FlightSegment> Segments { get; private set; } = [];
    public List<TravelCharge> Charges { get; private set; } = [];

    public override DivisionCode Division => DivisionCode.Travel;
    public override string SourceType => Source;
    public override string ServiceType => $"Travel ({TripType})";
    /// <summary>The earliest departure; the booking's creation stamp when no segment is loaded.</summary>
    public override DateTime ServiceDate => Segments.Count > 0 ? Segments.Min(s => s.DepartureAt) : CreatedAt;
    public override string? ServiceDescription =>
        $"PNR {Pnr} · {string.Join(" / ", Segments.OrderBy(s => s.SequenceNumber).Select(s => $"{s.OriginAirport}-{s.DestinationAirport}"))} · {Passengers.Count} pax";
    /// <summary>Every charge; only the cancellation fee once the booking was cancelled with a fee.</summary>
    [NotMapped]
    public override IEnumerable<BookingChargeBase> BillableCharges =>
        CancelledAt is null ? Charges : Charges.Where(c => c.ChargeType == CancellationFeeType);

    private TravelBooking() { }

    public static TravelBooking Create(string bookingNumber, CorporateCustomer customer, string? pnr, TripType tripType, string? customerReference)
    {
        var pnrValue = Guard.NotEmpty(pnr, "PNR").Trim().ToUpperInvariant();
        if (pnrValue.Length > 8)
            throw new BusinessRuleException("Travel.Pnr", "A PNR has at most 8 characters.");
        var booking = new TravelBooking { Pnr = pnrValue, TripType = tripType, CustomerReference = customerReference };
        booking.InitializeBooking(bookingNumber, customer);
        return booking;
    }

    public TravelPassenger AddPassenger(string fullName, string? passportNumber, DateOnly? passportExpiry,
        string? nationality, string? ticketNumber, string? mobile)
    {
        EnsureEditable();
        var passenger = new TravelPassenger
        {
            FullName = Guard.NotEmpty(fullName, "Passenger name"), PassportNumber = passportNumber,
            PassportExpiry = passportExpiry, Nationality = nationality, TicketNumber = ticketNumber, Mobile = mobile,
        };
        Passengers.Add(passenger);
        return passenger;
    }

    public FlightSegment AddSegment(Airline airline, string flightNumber, string originAirport, string destinationAirport,
        DateTime departureAt, DateTime arrivalAt, CabinClass cabinClass)
    {
        EnsureEditable();
        if (arrivalAt <= departureAt)
            throw new BusinessRuleException("Travel.SegmentTimes", "Arrival must be after departure.");
        var segment = new FlightSegment
        {
            SequenceNumber = Segments.Count + 1, AirlineId = airline.Id, Airline = airline,
            FlightNumber = Guard.NotEmpty(flightNumber, "Flight number"),
            OriginAirport = Guard.NotEmpty(originAirport, "Origin"), DestinationAirport = Guard.NotEmpty(destinationAirport, "Destination"),
            DepartureAt = departureAt, ArrivalAt = arrivalAt, CabinClass = cabinClass,
        };
        Segments.Add(segment);
        return segment;
    }

    public TravelCharge AddCharge(string chargeType, string description, decimal quantity, decimal unitPrice,
        decimal discount = 0, int? taxConfigurationId = null)
    {
        EnsureEditable();
        var charge = TravelCharge.New(chargeType, description, quantity, unitPrice, discount, taxConfigurationId);
        Charges.Add(charge);
        return charge;
    }

    /// <summary>Records the ticket issue; a Draft booking becomes Confirmed and so completable.</summary>
    public void MarkTicketed(DateTime utcNow)
    {
        EnsureEditable();
        if (TicketedAt is not null)
            throw new BusinessRuleException("Travel.AlreadyTicketed", $"Booking {BookingNumber} is already ticketed.");
        if (Status == BookingStatus.Draft) MoveTo(BookingStatus.Confirmed, "Ticketed", BookingStatus.Draft);
        TicketedAt = utcNow;
    }

    /// <summary>
    /// A positive fee on a ticketed booking is billable: it is added as a charge and the booking
    /// completes with the reason, so a service transaction bills the fee alone. Without a fee the
    /// booking is simply cancelled.
    /// </summary>
    public void CancelWithFee(decimal fee, string? reason, DateTime utcNow)
    {
        Guard.NotNegative(fee, "Cancellation fee");
        if (fee == 0m)
        {
            Cancel(reason, utcNow);
            return;
        }
        if (TicketedAt is null)
            throw new BusinessRuleException("Travel.NotTicketed", "A cancellation fee applies only to a ticketed booking.");

        AddCharge(CancellationFeeType, "Cancellation fee", 1, fee);
        CancellationReason = reason;
        CancelledAt = utcNow;
        Complete(utcNow, reason);
    }

    public void RequestRefund(decimal amount, string? reference)
    {
        Guard.Positive(amount, "Refund amount");
        RefundStatus = RefundStatus.Requested;
        RefundAmount = FinancialRounding.Round(amount);
        RefundReference = reference;
    }
}

public class TravelPassenger : AuditableEntity
{
    public int TravelBookingId { get; set; }
    public string FullName { get; set; } = string.Empty;
    /// <summary>Stored encrypted by the persistence layer; shown masked without permission.</summary>
    public string? PassportNumber { get; set; }
    public DateOnly? PassportExpiry { get; set; }
    public string? Nationality { get; set; }
    public string? TicketNumber { get; set; }
    public string? Mobile { get; set; }
}

public class FlightSegment : AuditableEntity
{
    public int TravelBookingId { get; set; }
    public int SequenceNumber { get; set; }
    public int AirlineId { get; set; }
    public Airline Airline { get; set; } = null!;
    public string FlightNumber { get; set; } = string.Empty;
    public string OriginAirport { get; set; } = string.Empty;
    public string DestinationAirport { get; set; } = string.Empty;
    public DateTime DepartureAt { get; set; }
    public DateTime ArrivalAt { get; set; }
    public CabinClass CabinClass { get; set; }
}

public class TravelCharge : BookingChargeBase
{
    public int TravelBookingId { get; set; }

    internal static TravelCharge New(string type, string description, decimal qty, decimal price, decimal discount, int? taxId)
        => Create<TravelCharge>(type, description, qty, price, discount, taxId);
}
