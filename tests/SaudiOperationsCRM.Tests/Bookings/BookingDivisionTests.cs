/* The four booking divisions worked through their pages as staff would: each booking's lifecycle
   from create to a billable completion, a cancellation, the refusals on the way, the status history
   on the Details page and the lists filtered by status and customer. */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Tests.Support;
using static SaudiOperationsCRM.Tests.Support.BookingPages;

namespace SaudiOperationsCRM.Tests.Bookings;

/// <summary>
/// Bookings made here stay in the shared database, so every check filters by customer, status or
/// booking number.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class BookingDivisionTests(AppFactory app)
{
    /// <summary>
    /// Formats a time to the minute, as the datetime-local fields post it.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm");

    /// <summary>The list filtered by status and customer shows <paramref name="shown"/> and not <paramref name="hidden"/>.</summary>
    private static async Task AssertListAsync(HttpClient c, string list, string customer, string status, string shown, string hidden)
    {
        // Checking both what is shown and what is hidden proves that the status filter excludes
        // the other booking.
        var html = await c.GetStringAsync($"{list}?Status={status}&CustomerId={customer}");
        Assert.Contains(shown, html);
        Assert.DoesNotContain(hidden, html);
    }

    [Fact]
    public async Task Rental_runs_from_booking_to_billable_return_and_another_is_cancelled()
    {
        using var c = await app.SignInAsync();
        // Options reads a select's entries from the page. The first customer listed is used for
        // everything in this test.
        var customer = Options(await c.GetStringAsync("/AutoRental/Create"), "CustomerId")[0].Value;
        // A start well into the future keeps these rentals clear of bookings made for today.
        var start = new DateTime(2031, 3, 3, 9, 0, 0);
        // The twelve-day window covers both rentals below (days 0–2 and 10–11), so the vehicle
        // found is free for both.
        var free = await c.GetFromJsonAsync<JsonElement>($"/Fleet/Available?from={Iso(start)}&to={Iso(start.AddDays(12))}&chauffeurFleet=false");
        var vehicle = free.GetProperty("vehicles")[0].GetProperty("id").GetInt32().ToString();
        // Builds the rental form. Confirm decides whether the booking is created as a Draft or
        // already confirmed.
        Dictionary<string, string> Rental(DateTime from, DateTime to, bool confirm) => new()
        {
            ["CustomerId"] = customer, ["VehicleId"] = vehicle, ["PickupLocation"] = "Olaya", ["DropoffLocation"] = "Airport",
            ["StartAt"] = Iso(from), ["EndAt"] = Iso(to), ["RateType"] = "Daily", ["NegotiatedRate"] = "", ["DiscountAmount"] = "0",
            ["CustomerReference"] = "PO-1", ["Notes"] = "", ["Confirm"] = confirm ? "true" : "false",
        };

        // End and start are swapped, so the form is refused before any booking is made.
        var (_, refused) = await c.SendAsync("/AutoRental/Create", "/AutoRental/Create", Rental(start.AddDays(2), start, true));
        Assert.Contains("Rental end must be after start.", refused);

        // SendAsync returns the new id and the page shown after the post. With Confirm false the
        // booking starts as a Draft.
        var (id, page) = await c.SendAsync("/AutoRental/Create", "/AutoRental/Create", Rental(start, start.AddDays(2), false));
        Assert.Contains(">Draft<", page);
        var details = $"/AutoRental/Details/{id}";
        // The steps have to run in this order: confirm, record the agreement's odometer and fuel
        // out, start, add a charge, then complete.
        await c.SendAsync(details, $"/AutoRental/Confirm/{id}", []);
        await c.SendAsync(details, $"/AutoRental/Agreement/{id}", new() { ["odometerOut"] = "12000", ["fuelOutPercent"] = "100" });
        await c.SendAsync(details, $"/AutoRental/Start/{id}", []);
        await c.SendAsync(details, $"/AutoRental/AddCharge/{id}", Charge());
        // Returning at 12450 km with 80% fuel against 12000 km and 100% out gives the line checked
        // below.
        var (_, done) = await c.SendAsync(details, $"/AutoRental/Complete/{id}", new() { ["odometerIn"] = "12450", ["fuelInPercent"] = "80" });
        // Completion reports a transaction and its SAR amount, with thousands separators and two
        // decimals.
        Assert.Matches(@"Service transaction \S+ is ready to bill \(SAR [\d,]+\.\d\d\)", done);
        Assert.Contains("12000 → 12450 km · fuel 100% → 80%", done);
        Assert.Contains("Airport parking", done);
        Assert.Contains("Billable transaction created.", done);
        // The Details history has to show each transition the rental went through.
        foreach (var step in new[] { "Confirmed", "InProgress", "Completed" }) Assert.Contains($"→ <strong>{step}</strong>", done);

        // The second rental takes days 10–11 and is created confirmed, so it skips the Draft step.
        var (other, _) = await c.SendAsync("/AutoRental/Create", "/AutoRental/Create", Rental(start.AddDays(10), start.AddDays(11), true));
        var (_, cancelled) = await c.SendAsync($"/AutoRental/Details/{other}", $"/AutoRental/Cancel/{other}", new() { ["reason"] = "Trip postponed" });
        Assert.Contains("→ <strong>Cancelled</strong>", cancelled);
        Assert.Contains("Trip postponed", cancelled);
        // Number reads the booking number from a page. Each status filter must show its own
        // booking and hide the other.
        await AssertListAsync(c, "/AutoRental", customer, "Cancelled", Number(cancelled), Number(done));
        await AssertListAsync(c, "/AutoRental", customer, "Completed", Number(done), Number(cancelled));
    }

    // Driven trips fall within a few weeks: the demo drivers' licences run a year from seeding.
    [Fact]
    public async Task Chauffeur_trip_is_assigned_run_and_billed_and_a_clashing_driver_is_refused()
    {
        using var c = await app.SignInAsync();
        var customer = Options(await c.GetStringAsync("/Chauffeur/Create"), "CustomerId")[0].Value;
        // Both trips built from this form share the same pickup time 45 days ahead, so they
        // overlap.
        Dictionary<string, string> Trip() => new()
        {
            ["CustomerId"] = customer, ["PassengerName"] = "Faisal Al-Harbi", ["PassengerMobile"] = "+966512345678", ["PassengerCount"] = "2",
            ["PickupLocation"] = "Kingdom Centre", ["DropoffLocation"] = "KAFD", ["PickupAt"] = Iso(DateTime.Today.AddDays(45).AddHours(3)), ["ServiceBasis"] = "Hourly",
            ["DurationHours"] = "4", ["Rate"] = "120", ["DiscountAmount"] = "0", ["CustomerReference"] = "", ["Notes"] = "",
        };
        // The new trip's page offers the driver and vehicle selects used for assignment.
        var (id, page) = await c.SendAsync("/Chauffeur/Create", "/Chauffeur/Create", Trip());
        var details = $"/Chauffeur/Details/{id}";
        var driver = Options(page, "driverId")[0];
        var vehicle = Options(page, "vehicleId")[0].Value;
        (_, page) = await c.SendAsync(details, $"/Chauffeur/Assign/{id}", new() { ["driverId"] = driver.Value, ["vehicleId"] = vehicle });
        // The option text starts with the driver's name before " · ", and after assignment the
        // page shows it.
        Assert.Contains(driver.Text.Split(" · ")[0], page);

        var (other, _) = await c.SendAsync("/Chauffeur/Create", "/Chauffeur/Create", Trip());
        // The second trip overlaps the first, so giving it the same driver is refused.
        var (_, refused) = await c.SendAsync($"/Chauffeur/Details/{other}", $"/Chauffeur/Assign/{other}", new() { ["driverId"] = driver.Value, ["vehicleId"] = vehicle });
        // Here page is still the first trip's Details page, so the refusal must name the first
        // trip's number.
        Assert.Contains($"Driver is already assigned to {Number(page)} in that time window.", refused);

        // Start must come after assignment; the charge then goes on the running trip before
        // completion.
        await c.SendAsync(details, $"/Chauffeur/Start/{id}", []);
        await c.SendAsync(details, $"/Chauffeur/AddCharge/{id}", Charge());
        var (_, done) = await c.SendAsync(details, $"/Chauffeur/Complete/{id}", []);
        Assert.Matches(@"Trip completed\. Transaction \S+ is ready to bill\.", done);
        Assert.Contains("Billable transaction created.", done);
        foreach (var step in new[] { "Confirmed", "InProgress", "Completed" }) Assert.Contains($"→ <strong>{step}</strong>", done);

        // The second trip was never assigned and is cancelled straight away.
        var (_, cancelled) = await c.SendAsync($"/Chauffeur/Details/{other}", $"/Chauffeur/Cancel/{other}", new() { ["reason"] = "Flight delayed" });
        Assert.Contains("→ <strong>Cancelled</strong>", cancelled);
        await AssertListAsync(c, "/Chauffeur", customer, "Cancelled", Number(cancelled), Number(done));
        await AssertListAsync(c, "/Chauffeur", customer, "Completed", Number(done), Number(cancelled));
    }

    [Fact]
    public async Task Travel_booking_is_ticketed_billed_and_refunded_and_cancellations_bill_only_a_fee()
    {
        using var c = await app.SignInAsync();
        // The form is read once for both the customer and the airline options.
        var form = await c.GetStringAsync("/Travel/Create");
        var customer = Options(form, "CustomerId")[0].Value;
        var airline = Options(form, "Segments[0].AirlineId")[0].Value;
        // Builds a round trip for two passengers over two segments, with a per-passenger fare and
        // service fee. The indexed names bind to the passenger and segment lists.
        Dictionary<string, string> Booking(string pnr) => new()
        {
            ["CustomerId"] = customer, ["Pnr"] = pnr, ["TripType"] = "RoundTrip", ["CustomerReference"] = "", ["Notes"] = "",
            ["FarePerPassenger"] = "1200", ["ServiceFeePerPassenger"] = "150", ["FareTaxConfigurationId"] = "",
            ["Passengers[0].FullName"] = "Noura Al-Qahtani", ["Passengers[0].PassportNumber"] = "P1234567", ["Passengers[0].PassportExpiry"] = "2033-01-31",
            ["Passengers[0].Nationality"] = "SA", ["Passengers[0].TicketNumber"] = "", ["Passengers[0].Mobile"] = "",
            ["Passengers[1].FullName"] = "Omar Al-Qahtani", ["Passengers[1].PassportNumber"] = "P7654321", ["Passengers[1].PassportExpiry"] = "2033-02-28",
            ["Passengers[1].Nationality"] = "SA", ["Passengers[1].TicketNumber"] = "", ["Passengers[1].Mobile"] = "",
            ["Segments[0].AirlineId"] = airline, ["Segments[0].FlightNumber"] = "SV1020", ["Segments[0].OriginAirport"] = "RUH",
            ["Segments[0].DestinationAirport"] = "JED", ["Segments[0].DepartureAt"] = "2031-06-01T10:00", ["Segments[0].ArrivalAt"] = "2031-06-01T12:00", ["Segments[0].CabinClass"] = "Economy",
            ["Segments[1].AirlineId"] = airline, ["Segments[1].FlightNumber"] = "SV1021", ["Segments[1].OriginAirport"] = "JED",
            ["Segments[1].DestinationAirport"] = "RUH", ["Segments[1].DepartureAt"] = "2031-06-05T18:00", ["Segments[1].ArrivalAt"] = "2031-06-05T20:00", ["Segments[1].CabinClass"] = "Business",
        };
        // The page shows the second passenger and the return flight, so both indexed entries were
        // saved.
        var (id, page) = await c.SendAsync("/Travel/Create", "/Travel/Create", Booking("TRV01A"));
        Assert.Contains("Omar Al-Qahtani", page);
        Assert.Contains("SV1021", page);
        var details = $"/Travel/Details/{id}";
        // A travel booking goes through ticketing instead of a start step, so its history has no
        // InProgress.
        await c.SendAsync(details, $"/Travel/Ticket/{id}", []);
        await c.SendAsync(details, $"/Travel/AddCharge/{id}", Charge());
        var (_, done) = await c.SendAsync(details, $"/Travel/Complete/{id}", []);
        Assert.Matches(@"Travel completed\. Transaction \S+ is ready to bill\.", done);
        foreach (var step in new[] { "Confirmed", "Completed" }) Assert.Contains($"→ <strong>{step}</strong>", done);
        // The refund is taken after completion and listed as Requested with its amount and
        // reference.
        var (_, refund) = await c.SendAsync(details, $"/Travel/Refund/{id}", new() { ["amount"] = "300", ["reference"] = "RF-77" });
        Assert.Contains("Requested · SAR 300.00 RF-77", refund);

        // The second booking is ticketed before being cancelled with a fee of 250.
        var (fee, _) = await c.SendAsync("/Travel/Create", "/Travel/Create", Booking("TRV01B"));
        await c.SendAsync($"/Travel/Details/{fee}", $"/Travel/Ticket/{fee}", []);
        var (_, billed) = await c.SendAsync($"/Travel/Details/{fee}", $"/Travel/Cancel/{fee}", new() { ["cancellationFee"] = "250", ["reason"] = "Client cancelled" });
        Assert.Contains("the cancellation fee is billable", billed);
        Assert.Contains("Billable transaction created.", billed);
        // Because the fee is billable, the cancelled booking ends as Completed and not as
        // Cancelled.
        Assert.Contains("→ <strong>Completed</strong>", billed);
        Assert.Contains("Client cancelled", billed);
        // The transaction is found by the booking's number. Its gross is the 250 fee alone, not
        // the fares.
        Assert.Equal(250m, await app.DbAsync(db => db.ServiceTransactions
            .Where(t => t.BookingReference == Number(billed)).Select(t => t.GrossAmount).SingleAsync()));

        // The third booking is never ticketed and is cancelled with no fee. It ends Cancelled and
        // creates no transaction.
        var (free, _) = await c.SendAsync("/Travel/Create", "/Travel/Create", Booking("TRV01C"));
        var (_, cancelled) = await c.SendAsync($"/Travel/Details/{free}", $"/Travel/Cancel/{free}", new() { ["cancellationFee"] = "0", ["reason"] = "" });
        Assert.Contains("→ <strong>Cancelled</strong>", cancelled);
        Assert.DoesNotContain("Billable transaction created.", cancelled);
        // The fee-billed booking appears under Completed, so each status filter tells the two
        // cancelled bookings apart.
        await AssertListAsync(c, "/Travel", customer, "Cancelled", Number(cancelled), Number(billed));
        await AssertListAsync(c, "/Travel", customer, "Completed", Number(billed), Number(cancelled));
    }

    [Fact]
    public async Task Hotel_booking_with_two_transfers_is_confirmed_assigned_and_billed_and_another_is_cancelled()
    {
        using var c = await app.SignInAsync();
        // The Hotels page supplies the customer that becomes the new hotel's billing customer.
        var hotels = await c.GetStringAsync("/HotelChauffeur/Hotels");
        var customer = Options(hotels, "BillingCustomerId")[0].Value;
        await c.SendAsync("/HotelChauffeur/Hotels", "/HotelChauffeur/CreateHotel", new()
        {
            ["NameEn"] = "Test Palace Riyadh", ["NameAr"] = "قصر الاختبار", ["City"] = "Riyadh", ["District"] = "Olaya", ["Address"] = "King Fahd Rd",
            ["ContactPerson"] = "", ["Phone"] = "", ["Email"] = "", ["StarRating"] = "5", ["BillingCustomerId"] = customer,
        });
        // Picks the new hotel from the booking form's select by its name.
        var hotel = Options(await c.GetStringAsync("/HotelChauffeur/Create"), "HotelId").Single(h => h.Text == "Test Palace Riyadh").Value;
        // BillingCustomerId is left empty, yet the lists below, filtered by the hotel's billing
        // customer, show these bookings. The two transfers are three days apart.
        Dictionary<string, string> Booking() => new()
        {
            ["HotelId"] = hotel, ["BillingCustomerId"] = "", ["CustomerReference"] = "", ["Notes"] = "", ["GuestName"] = "Hassan Al-Dosari",
            ["GuestMobile"] = "", ["RoomNumber"] = "1204", ["ReservationReference"] = "RES-9",
            ["Transfers[0].TransferType"] = "In", ["Transfers[0].PickupLocation"] = "King Khalid International Airport", ["Transfers[0].DropoffLocation"] = "Hotel",
            ["Transfers[0].ScheduledAt"] = Iso(DateTime.Today.AddDays(50).AddHours(4)), ["Transfers[0].FlightNumber"] = "SV123", ["Transfers[0].Price"] = "250",
            ["Transfers[1].TransferType"] = "Out", ["Transfers[1].PickupLocation"] = "Hotel", ["Transfers[1].DropoffLocation"] = "King Khalid International Airport",
            ["Transfers[1].ScheduledAt"] = Iso(DateTime.Today.AddDays(53).AddHours(4)), ["Transfers[1].FlightNumber"] = "SV124", ["Transfers[1].Price"] = "250",
        };
        var (id, page) = await c.SendAsync("/HotelChauffeur/Create", "/HotelChauffeur/Create", Booking());
        var details = $"/HotelChauffeur/Details/{id}";
        (_, page) = await c.SendAsync(details, $"/HotelChauffeur/Confirm/{id}", new() { ["confirmationNumber"] = "HC-5521" });
        Assert.Contains("HC-5521", page);
        // The transfer ids are read from the hidden transferId inputs. There must be exactly one
        // per transfer posted.
        var transfers = System.Text.RegularExpressions.Regex.Matches(page, "name=\"transferId\" value=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(2, transfers.Count);
        var driver = Options(page, "driverId")[0];
        var vehicle = Options(page, "vehicleId")[0].Value;
        // Both transfers get the same driver and vehicle. This is accepted because the transfers
        // are days apart.
        foreach (var transfer in transfers)
            (_, page) = await c.SendAsync(details, $"/HotelChauffeur/AssignTransfer/{id}", new() { ["transferId"] = transfer, ["driverId"] = driver.Value, ["vehicleId"] = vehicle });
        // Splitting on the driver's name plus " · " gives one more piece than there are matches,
        // so 2 matches means both transfers show the driver.
        Assert.Equal(2, page.Split(driver.Text.Split(" · ")[0] + " · ").Length - 1);
        await c.SendAsync(details, $"/HotelChauffeur/AddCharge/{id}", Charge());
        // Completing after the charge turns the booking into a billable transaction.
        var (_, done) = await c.SendAsync(details, $"/HotelChauffeur/Complete/{id}", []);
        Assert.Matches(@"Booking completed\. Transaction \S+ is ready to bill\.", done);
        Assert.Contains("Billable transaction created.", done);
        foreach (var step in new[] { "Confirmed", "Completed" }) Assert.Contains($"→ <strong>{step}</strong>", done);

        // The second booking copies the first but is never confirmed or assigned before it is
        // cancelled.
        var (other, _) = await c.SendAsync("/HotelChauffeur/Create", "/HotelChauffeur/Create", Booking());
        var (_, cancelled) = await c.SendAsync($"/HotelChauffeur/Details/{other}", $"/HotelChauffeur/Cancel/{other}", new() { ["reason"] = "Guest stayed elsewhere" });
        Assert.Contains("→ <strong>Cancelled</strong>", cancelled);
        await AssertListAsync(c, "/HotelChauffeur", customer, "Cancelled", Number(cancelled), Number(done));
        await AssertListAsync(c, "/HotelChauffeur", customer, "Completed", Number(done), Number(cancelled));
    }
}
