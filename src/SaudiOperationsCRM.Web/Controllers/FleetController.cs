/*
 * Manages vehicle categories, vehicles and drivers. Viewing needs AutoRental.View, vehicle and
 * category changes need AutoRental.Manage, and driver changes need Chauffeur.Manage. Index loads
 * all three lists without filters, and each write action calls one IFleetService method and then
 * passes a message and Index to Done. Available answers with JSON rather than a view.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Fleet;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Infrastructure.Hosting;

namespace SaudiOperationsCRM.Web.Controllers;

[HasPermission("AutoRental.View")]
public sealed class FleetController : AppController
{
    private readonly IFleetService _fleet;
    public FleetController(IFleetService fleet) => _fleet = fleet;

    public async Task<IActionResult> Index(CancellationToken ct)
    {
        var categories = await _fleet.CategoriesAsync(ct);
        // Both lists ask only for page 1 with 200 rows, so fleet entries beyond the first 200 do
        // not appear here.
        var vehicles = await _fleet.VehiclesAsync(null, null, new PageRequest(1, 200), ct);
        var drivers = await _fleet.DriversAsync(null, new PageRequest(1, 200), ct);
        return View(new Models.FleetViewModel(categories, vehicles, drivers));
    }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> CreateCategory(VehicleCategoryRequest r, CancellationToken ct)
    { await _fleet.CreateCategoryAsync(r, ct); return Done("Category created.", nameof(Index)); }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> CreateVehicle(VehicleRequest r, CancellationToken ct)
    { await _fleet.CreateVehicleAsync(r, ct); return Done("Vehicle added.", nameof(Index)); }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> CreateDriver(DriverRequest r, CancellationToken ct)
    { await _fleet.CreateDriverAsync(r, ct); return Done("Driver added.", nameof(Index)); }

    [HttpPost, HasPermission("AutoRental.Manage")]
    public async Task<IActionResult> VehicleStatus(int id, VehicleStatus status, CancellationToken ct)
    { await _fleet.SetVehicleStatusAsync(id, status, ct); return Done("Vehicle status updated.", nameof(Index)); }

    [HttpPost, HasPermission("Chauffeur.Manage")]
    public async Task<IActionResult> DriverStatus(int id, DriverStatus status, CancellationToken ct)
    { await _fleet.SetDriverStatusAsync(id, status, ct); return Done("Driver status updated.", nameof(Index)); }

    /// <summary>
    /// This action also carries Operations.View on top of the class-level permission.
    /// </summary>
    [HasPermission("Operations.View")]
    public async Task<IActionResult> Available(DateTime from, DateTime to, bool? chauffeurFleet, CancellationToken ct)
    {
        var vehicles = await _fleet.AvailableVehiclesAsync(from, to, chauffeurFleet, ct);
        var drivers = await _fleet.AvailableDriversAsync(from, to, ct);
        // The anonymous object is serialised with the properties vehicles and drivers.
        return Json(new { vehicles, drivers });
    }
}
