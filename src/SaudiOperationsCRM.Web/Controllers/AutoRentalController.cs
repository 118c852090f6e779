/*
 * Handles staff requests for rental bookings by passing each one to the rental service, then
 * showing a view or returning to the booking's details through Done. The class-level attribute
 * requires AutoRental.View for every action, and each action that creates or changes a booking
 * also carries AutoRental.Manage. The list page reuses a bookings view shared with other
 * divisions. The create form is prefilled with a default pickup time and the vehicles free on that
 * first day. The post actions follow the booking's lifecycle (confirm, issue agreement with
 * odometer and fuel readings, start, complete into a billable transaction), but the controller
 * itself enforces no order between them.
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

[HasPermission("AutoRental.View")]
public sealed class AutoRentalController : AppController
{
    private readonly IRentalService _service;
    private readonly ICustomerService _customers;
    private readonly IFleetService _fleet;
    /// <summary>
    /// Used only to work out the default pickup time on the create form.
    /// </summary>
    private readonly IClock _clock;

    public AutoRentalController(IRentalService service, ICustomerService customers, IFleetService fleet, IClock clock)
    {
        _service = service;
        _customers = customers;
        _fleet = fleet;
        _clock = clock;
    }

    public async Task<IActionResult> Index([FromQuery] BookingFilter filter, CancellationToken ct)
    {
        PagedResult<BookingListItemDto> result = await _service.ListAsync(filter, ct);
        // Tags the shared view with the AutoRental division, loads every customer for the filter,
        // and passes whether the user holds AutoRental.Manage.
        return View("~/Views/Shared/Bookings.cshtml", new BookingListViewModel(
            DivisionCode.AutoRental, result, filter, await _customers.LookupAsync(false, ct),
            User.Can("AutoRental.Manage")));
    }

    public async Task<IActionResult> Details(int id, CancellationToken ct) => View(await _service.GetAsync(id, ct));

    [HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Create(CancellationToken ct)
    {
        // Shifts UTC forward three hours, takes that date, moves to the next day and sets 09:00;
        // for example, 22:30 UTC on the 5th becomes 01:30 on the 6th, so the default pickup is
        // 09:00 on the 7th.
        DateTime pickup = _clock.UtcNow.AddHours(3).Date.AddDays(1).AddHours(9);
        IReadOnlyList<LookupDto> customers = await _customers.LookupAsync(true, ct);
        // Vehicles are found for a one-day window from the default pickup, with the
        // chauffeurFleet flag false. The list is not worked out again if staff change the dates
        // on the form.
        IReadOnlyList<LookupDto> vehicles = await _fleet.AvailableVehiclesAsync(pickup, pickup.AddDays(1), false, ct);
        return View(new RentalFormModel(customers, vehicles) { StartAt = pickup, EndAt = pickup.AddDays(1) });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Create(CreateRentalRequest r, CancellationToken ct)
    {
        int id = await _service.CreateAsync(r, ct);
        return Done("Rental booking created.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Confirm(int id, CancellationToken ct)
    {
        await _service.ConfirmAsync(id, ct);
        return Done("Booking confirmed.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Agreement(int id, int odometerOut, int fuelOutPercent, CancellationToken ct)
    {
        await _service.IssueAgreementAsync(id, odometerOut, fuelOutPercent, ct);
        return Done("Rental agreement issued.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Start(int id, CancellationToken ct)
    {
        await _service.StartAsync(id, ct);
        return Done("Rental started (vehicle out).", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Complete(int id, int? odometerIn, int? fuelInPercent, CancellationToken ct)
    {
        // Readings bind as null when the form omits them. The message shows the new transaction
        // number and its total formatted by Ui.Sar.
        CompletionResultDto result = await _service.CompleteAsync(id, odometerIn, fuelInPercent, ct);
        return Done($"Rental completed. Service transaction {result.TransactionNumber} is ready to bill ({Ui.Sar(result.TotalAmount)}).",
            nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> Cancel(int id, string reason, CancellationToken ct)
    {
        await _service.CancelAsync(id, reason, ct);
        return Done("Booking cancelled.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> AddCharge(int id, ChargeRequest r, CancellationToken ct)
    {
        await _service.AddChargeAsync(id, r, ct);
        return Done("Charge added.", nameof(Details), new { id });
    }
}
