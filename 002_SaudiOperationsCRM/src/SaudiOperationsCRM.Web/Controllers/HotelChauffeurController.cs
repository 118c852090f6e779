/*
 * Serves the hotel chauffeur booking screens: a list, a create form, a details page, and actions
 * that assign drivers and move transfers forward. Each action builds a MediatR query or command
 * from request data and renders or redirects with the result. After each state-changing command,
 * the controller passes the target status, the current culture and the command's result to a
 * notify helper. Creation then returns to the list, and the other posts return to the booking's
 * details page.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.HotelBookings;
using SaudiOperationsCRM.Domain.Entities;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Web.Infrastructure;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

[Authorize]
public partial class HotelChauffeurController(IMediator mediator, IUserAccessor users, IReferenceDataService refData) : Controller
{
    /// <summary>
    /// Lists bookings in a rolling window from seven days before now to fourteen days after, in
    /// UTC. At any moment that covers 21 days.
    /// </summary>
    public async Task<IActionResult> Index(CancellationToken ct)
    => View(await mediator.Send(new GetHotelBookings.Query
        { From = DateTimeOffset.UtcNow.AddDays(-7), To = DateTimeOffset.UtcNow.AddDays(14) }, ct));

    /// <summary>
    /// Hotel and customer lookups are materialised with ToList into ViewBag before the empty form
    /// is rendered.
    /// </summary>
    public async Task<IActionResult> Create(CancellationToken ct)
    {
        ViewData["Title"] = "New hotel chauffeur booking";
        ViewBag.Hotels = (await refData.GetLookupAsync(LookupType.Hotels, ct)).ToList();
        ViewBag.Customers = (await refData.GetLookupAsync(LookupType.Customers, ct)).ToList();
        return View(new HotelBookingFormModel());
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(HotelBookingFormModel form, CancellationToken ct)
    {
        // When validation fails, the posted form is shown again and no command is sent.
        if (!ModelState.IsValid) return View(form);
        // Each entry in form.Transfers becomes one Row, kept in posted order. An empty list gives
        // an empty array.
        var id = await mediator.Send(new CreateHotelBooking.Command(users.UserId, form.HotelId, form.BillingCustomerId,
            form.CustomerReference, form.GuestName, form.GuestMobile, form.RoomNumber, form.ReservationReference,
            form.Notes, form.Transfers.Select(t => new CreateHotelBooking.Row(t.TransferType,
                t.PickupLocation, t.DropoffLocation, t.ScheduledAt, t.FlightNumber, t.Price, t.Notes)).ToArray()), ct);
        NotifyCreated(BookingStatus.PendingAssignment, System.Globalization.CultureInfo.CurrentCulture, id);
        return RedirectToAction(nameof(Index));
    }

    [Authorize(Roles = "Operator,Administrator")]
    public async Task<IActionResult> Details(long id, CancellationToken ct)
    {
        var case_ = await mediator.Send(new GetHotelBookingDetails.Query(id), ct);
        // When the booking isn't found, the driver lookup is skipped, so the view gets a null
        // model and an empty driver list.
        var drivers = case_ == null ? [] : await refData.GetLookupAsync(LookupType.Drivers, ct, true);
        ViewBag.IsClient = User.IsInRole(UserRoles.Client);
        ViewBag.Drivers = drivers.Select(d => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(d.Name, d.Id.ToString())).ToList();
        return View(case_);
    }

    [Authorize(Roles = "Operator,Administrator")]
    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Assign(long id, long driverId, CancellationToken ct)
    {
        // The command's result is handed to NotifyTransition together with the DriverAssigned
        // status.
        var subject = await mediator.Send(new AssignDriverToBooking.Command(users.UserId, id, driverId), ct);
        NotifyTransition(BookingStatus.DriverAssigned, System.Globalization.CultureInfo.CurrentCulture, subject);
        return RedirectToAction(nameof(Details), new { id });
    }

    [Authorize(Roles = "Operator,Administrator")]
    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> StartTransfer(long transferId, long id, CancellationToken ct)
    {
        // Only transferId reaches the command. The id value is the parent booking and is used only
        // to redirect back to its details.
        var subject = await mediator.Send(new StartHotelTransferInProgress.Command(users.UserId, transferId), ct);
        NotifyTransition(BookingStatus.InProgress, System.Globalization.CultureInfo.CurrentCulture, subject);
        return RedirectToAction(nameof(Details), new { id });
    }

    [Authorize(Roles = "Operator,Administrator")]
    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> CompleteTransfer(long transferId, long id, CancellationToken ct)
    {
        // As with starting, the transfer is identified by transferId, and the redirect uses the
        // booking id.
        var subject = await mediator.Send(new CompleteHotelTransfer.Command(users.UserId, transferId), ct);
        NotifyTransition(BookingStatus.Completed, System.Globalization.CultureInfo.CurrentCulture, subject);
        return RedirectToAction(nameof(Details), new { id });
    }
}
