/*
 * Handles staff requests for chauffeur bookings by passing each one to the chauffeur service, then
 * showing a view or returning to the booking's details through Done. Chauffeur.View guards every
 * action, and each action that changes data also carries Chauffeur.Manage. Unlike rentals, a
 * booking gets its driver and vehicle through a separate Assign step. The details page therefore
 * also loads the drivers and chauffeur vehicles free for the booking's time span. The default
 * pickup on the create form and its availability lists come from the clock, and they are not
 * worked out again when staff edit the time.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.AutoRental;
using SaudiOperationsCRM.Application.Features.Chauffeur;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Fleet;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Infrastructure;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

[HasPermission("Chauffeur.View")]
public sealed class ChauffeurController : AppController
{
    private readonly IChauffeurService _service;
    private readonly ICustomerService _customers;
    private readonly IFleetService _fleet;
    /// <summary>
    /// Used only to work out the default pickup time on the create form.
    /// </summary>
    private readonly IClock _clock;

    public ChauffeurController(IChauffeurService service, ICustomerService customers, IFleetService fleet, IClock clock)
    {
        _service = service;
        _customers = customers;
        _fleet = fleet;
        _clock = clock;
    }

    public async Task<IActionResult> Index([FromQuery] BookingFilter filter, CancellationToken ct)
    {
        PagedResult<BookingListItemDto> result = await _service.ListAsync(filter, ct);
        // Same shared bookings view as rentals, tagged with the Chauffeur division, with every
        // customer in the filter's customer list.
        return View("~/Views/Shared/Bookings.cshtml", new BookingListViewModel(
            DivisionCode.Chauffeur, result, filter, await _customers.LookupAsync(false, ct),
            User.Can("Chauffeur.Manage")));
    }

    public async Task<IActionResult> Details(int id, CancellationToken ct)
    {
        ChauffeurDetailDto booking = await _service.GetAsync(id, ct);
        // The window runs from pickup for the booking's duration, but never less than one hour.
        // For example, a zero duration with an 08:00 pickup checks 08:00 to 09:00, and a
        // three-hour duration checks 08:00 to 11:00.
        DateTime end = booking.PickupAt.AddHours((double)Math.Max(booking.DurationHours, 1));
        // Both lookups cover the same window, and vehicles are limited by the chauffeurFleet
        // flag set true.
        return View(new ChauffeurDetailsViewModel(
            booking,
            await _fleet.AvailableDriversAsync(booking.PickupAt, end, ct),
            await _fleet.AvailableVehiclesAsync(booking.PickupAt, end, chauffeurFleet: true, ct)));
    }

    [HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Create(CancellationToken ct)
    {
        // Next day at 08:00 after a three-hour shift of UTC; for example, 21:00 UTC on the 5th
        // becomes 00:00 on the 6th, so pickup is 08:00 on the 7th.
        DateTime pickup = _clock.UtcNow.AddHours(3).Date.AddDays(1).AddHours(8);
        IReadOnlyList<LookupDto> customers = await _customers.LookupAsync(true, ct);
        // Drivers and vehicles are found for a fixed four-hour window from the default pickup,
        // whatever duration staff later enter.
        IReadOnlyList<LookupDto> drivers = await _fleet.AvailableDriversAsync(pickup, pickup.AddHours(4), ct);
        IReadOnlyList<LookupDto> vehicles = await _fleet.AvailableVehiclesAsync(pickup, pickup.AddHours(4), true, ct);
        return View(new ChauffeurFormModel(customers, drivers, vehicles) { PickupAt = pickup });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Create(CreateChauffeurRequest r, CancellationToken ct)
    {
        int id = await _service.CreateAsync(r, ct);
        return Done("Chauffeur booking created.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Assign(int id, int driverId, int vehicleId, CancellationToken ct)
    {
        await _service.AssignAsync(id, driverId, vehicleId, ct);
        return Done("Driver and vehicle assigned.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Start(int id, CancellationToken ct)
    {
        await _service.StartAsync(id, ct);
        return Done("Trip started.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Complete(int id, CancellationToken ct)
    {
        CompletionResultDto result = await _service.CompleteAsync(id, ct);
        // Only the transaction number is reported; unlike the rental completion, no amount is
        // shown.
        return Done($"Trip completed. Transaction {result.TransactionNumber} is ready to bill.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> Cancel(int id, string reason, CancellationToken ct)
    {
        await _service.CancelAsync(id, reason, ct);
        return Done("Booking cancelled.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> AddCharge(int id, ChargeRequest r, CancellationToken ct)
    {
        await _service.AddChargeAsync(id, r, ct);
        return Done("Charge added.", nameof(Details), new { id });
    }
}
