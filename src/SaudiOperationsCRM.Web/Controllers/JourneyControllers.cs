/*
 * Three MVC controllers turn staff query strings and form posts into calls on application
 * services, then either render a view or hand a status message and a target action to the
 * inherited Done helper. Each controller's class-level permission gates every action, and each
 * state-changing POST also requires its division's Manage permission. The travel and hotel
 * chauffeur booking lists share one view and differ only in division code, list data and the
 * Manage flag. The create actions drop blank rows from posted lists before building the service
 * request. Operations only lists transactions.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.HotelChauffeur;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Features.Settings;
using SaudiOperationsCRM.Application.Features.Travel;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Infrastructure;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

/* ===================== Travel ===================== */

[HasPermission("Travel.View")]
public sealed class TravelController : AppController
{
    private readonly ITravelService _service;
    private readonly ICustomerService _customers;
    private readonly ISettingsService _settings;

    public TravelController(ITravelService service, ICustomerService customers, ISettingsService settings)
    {
        _service = service;
        _customers = customers;
        _settings = settings;
    }

    /// <summary>
    /// The filter is bound from the query string and passed to the service unchanged. The
    /// Travel.Manage check goes into the view model as a flag, so one view model type serves both
    /// booking divisions.
    /// </summary>
    public async Task<IActionResult> Index([FromQuery] BookingFilter filter, CancellationToken ct = default)
    {
        var page = await _service.ListAsync(filter, ct);
        var lookup = await _customers.LookupAsync(false, ct);
        return View("~/Views/Shared/Bookings.cshtml",
            new BookingListViewModel(DivisionCode.Travel, page, filter, lookup, User.Can("Travel.Manage")));
    }

    public async Task<IActionResult> Details(int id, CancellationToken ct = default)
        => View(await _service.GetAsync(id, ct));

    [HasPermission("Travel.Manage")]
    public async Task<IActionResult> Create(CancellationToken ct = default)
    {
        // Only active customers are offered for a new travel booking, while the list page loads the
        // full customer lookup.
        var customers = await _customers.LookupAsync(true, ct);
        var airlines = await _service.AirlinesAsync(ct);
        var taxes = await _settings.TaxConfigurationsAsync(ct);
        return View(new TravelFormModel(customers, airlines, taxes));
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> Create(TravelFormModel m, CancellationToken ct = default)
    {
        // Passenger rows with a blank name are dropped, and so are segments with an airline id of
        // zero or less or a blank flight number. This keeps unfilled form rows out of the request.
        // For example, three posted passengers with one blank name become two.
        var passengers = m.Passengers.Where(p => !string.IsNullOrWhiteSpace(p.FullName)).ToList();
        var segments = m.Segments.Where(s => s.AirlineId > 0 && !string.IsNullOrWhiteSpace(s.FlightNumber)).ToList();
        var id = await _service.CreateAsync(new CreateTravelRequest(
            m.CustomerId, m.Pnr, m.TripType, m.CustomerReference, m.Notes, passengers, segments,
            m.FarePerPassenger, m.ServiceFeePerPassenger, m.FareTaxConfigurationId), ct);
        // The message goes to Done together with the Details action and the new booking's id as
        // route values.
        return Done("Travel booking created.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> Ticket(int id, CancellationToken ct = default)
    {
        await _service.TicketAsync(id, ct);
        return Done("Tickets issued.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> Complete(int id, CancellationToken ct = default)
    {
        var result = await _service.CompleteAsync(id, ct);
        // The transaction number shown to the user comes from the service's completion result.
        return Done($"Travel completed. Transaction {result.TransactionNumber} is ready to bill.",
            nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> Cancel(int id, decimal cancellationFee, string? reason, CancellationToken ct = default)
    {
        await _service.CancelAsync(id, cancellationFee, reason, ct);
        // Only the message depends on the fee: a positive fee adds the billable note, and zero or
        // a negative value gives the plain text. The fee itself is always passed to the service as
        // posted.
        return Done(cancellationFee > 0 ? "Booking cancelled; the cancellation fee is billable."
            : "Booking cancelled.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> Refund(int id, decimal amount, string? reference, CancellationToken ct = default)
    {
        // The amount and reference are passed unchanged, so any limit on the refund is left to the
        // service.
        await _service.RequestRefundAsync(id, amount, reference, ct);
        return Done("Refund requested.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Travel.Manage")]
    public async Task<IActionResult> AddCharge(int id, ChargeRequest r, CancellationToken ct = default)
    {
        await _service.AddChargeAsync(id, r, ct);
        return Done("Charge added.", nameof(Details), new { id });
    }
}

/* ===================== Hotel & Chauffeur ===================== */

[HasPermission("Hotel.View")]
public sealed class HotelChauffeurController : AppController
{
    private readonly IHotelService _service;
    private readonly ICustomerService _customers;
    private readonly Application.Features.Fleet.IFleetService _fleet;

    public HotelChauffeurController(IHotelService service, ICustomerService customers, Application.Features.Fleet.IFleetService fleet)
    {
        _service = service;
        _customers = customers;
        _fleet = fleet;
    }

    public async Task<IActionResult> Index([FromQuery] BookingFilter filter, CancellationToken ct = default)
    {
        var page = await _service.ListAsync(filter, ct);
        var lookup = await _customers.LookupAsync(false, ct);
        return View("~/Views/Shared/Bookings.cshtml",
            new BookingListViewModel(DivisionCode.HotelChauffeur, page, filter, lookup, User.Can("Hotel.Manage")));
    }

    /// <summary>
    /// This action has no Manage attribute, so Hotel.View alone is enough to see the hotel list.
    /// Adding a hotel still requires Hotel.Manage.
    /// </summary>
    public async Task<IActionResult> Hotels(CancellationToken ct = default)
    {
        var hotels = await _service.HotelsAsync(ct);
        var lookup = await _customers.LookupAsync(true, ct);
        return View(new HotelsViewModel(hotels, lookup));
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> CreateHotel(HotelRequest r, CancellationToken ct = default)
    {
        await _service.CreateHotelAsync(r, ct);
        return Done("Hotel added.", nameof(Hotels));
    }

    public async Task<IActionResult> Details(int id, CancellationToken ct = default)
    {
        var detail = await _service.GetAsync(id, ct);
        // The driver and vehicle availability window starts at the earliest scheduled transfer and
        // lasts two hours. If the booking has no transfers, it starts at the current UTC time. For
        // example, a first transfer at 09:00 gives a 09:00 to 11:00 window. Later transfers do not
        // widen this window.
        var firstTransfer = detail.Transfers.OrderBy(t => t.ScheduledAt).FirstOrDefault();
        var from = firstTransfer?.ScheduledAt ?? DateTime.UtcNow;
        var drivers = await _fleet.AvailableDriversAsync(from, from.AddHours(2), ct);
        // Vehicles come from the chauffeur fleet, and drivers are queried over the same window.
        var vehicles = await _fleet.AvailableVehiclesAsync(from, from.AddHours(2), chauffeurFleet: true, ct);
        return View(new HotelDetailsViewModel(detail, drivers, vehicles));
    }

    [HasPermission("Hotel.Manage")]
    public async Task<IActionResult> Create(CancellationToken ct = default)
    {
        var hotels = await _service.HotelLookupAsync(ct);
        // As with travel bookings, only active customers are offered as billing customers.
        var customers = await _customers.LookupAsync(true, ct);
        return View(new HotelBookingFormModel(hotels, customers));
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> Create(HotelBookingFormModel m, CancellationToken ct = default)
    {
        // Transfers with a blank pickup location are dropped. Each remaining transfer is copied
        // with GuestIndex set to 0, because the request below always holds exactly one guest.
        var transfers = m.Transfers.Where(t => !string.IsNullOrWhiteSpace(t.PickupLocation))
            .Select(t => t with { GuestIndex = 0 }).ToList();
        // The single guest is built from the form's top-level guest fields rather than from a
        // posted list.
        var id = await _service.CreateAsync(new CreateHotelBookingRequest(
            m.HotelId, m.BillingCustomerId, m.CustomerReference, m.Notes,
            [new GuestRequest(m.GuestName, m.GuestMobile, m.RoomNumber, m.ReservationReference)],
            transfers), ct);
        return Done("Hotel chauffeur booking created.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> Confirm(int id, string confirmationNumber, CancellationToken ct = default)
    {
        await _service.ConfirmAsync(id, confirmationNumber, ct);
        return Done("Booking confirmed.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> AssignTransfer(int id, int transferId, int driverId, int vehicleId, CancellationToken ct = default)
    {
        // The transfer, driver and vehicle ids are passed straight through. The drivers and
        // vehicles offered on Details were limited to the first transfer's window, but nothing
        // here checks the chosen ids against that list.
        await _service.AssignTransferAsync(id, transferId, driverId, vehicleId, ct);
        return Done("Transfer assigned.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> Complete(int id, CancellationToken ct = default)
    {
        var result = await _service.CompleteAsync(id, ct);
        return Done($"Booking completed. Transaction {result.TransactionNumber} is ready to bill.",
            nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> Cancel(int id, string? reason, CancellationToken ct = default)
    {
        // Unlike travel cancellation, hotel cancellation takes no fee, so the message is always
        // the same.
        await _service.CancelAsync(id, reason, ct);
        return Done("Booking cancelled.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Hotel.Manage")]
    public async Task<IActionResult> AddCharge(int id, ChargeRequest r, CancellationToken ct = default)
    {
        // Charges use the same ChargeRequest shape as travel charges but go to the hotel service.
        await _service.AddChargeAsync(id, r, ct);
        return Done("Charge added.", nameof(Details), new { id });
    }
}

/* ===================== Operations ===================== */

[HasPermission("Operations.View")]
public sealed class OperationsController : AppController
{
    private readonly ITransactionQueries _queries;
    private readonly ICustomerService _customers;

    public OperationsController(ITransactionQueries queries, ICustomerService customers)
    {
        _queries = queries;
        _customers = customers;
    }

    /// <summary>
    /// The only action here is a read-only transaction list, filtered from the query string and
    /// shown with the full customer lookup.
    /// </summary>
    public async Task<IActionResult> Index([FromQuery] TransactionFilter filter, CancellationToken ct = default)
    {
        var page = await _queries.ListAsync(filter, ct);
        var lookup = await _customers.LookupAsync(false, ct);
        return View(new TransactionsViewModel(page, filter, lookup));
    }
}
