/*
 * Bundles all vehicle categories with separately paged vehicles and drivers for one fleet view.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Fleet;

namespace SaudiOperationsCRM.Web.Models;

public sealed record FleetViewModel(
    IReadOnlyList<VehicleCategoryDto> Categories,
    PagedResult<VehicleDto> Vehicles,
    PagedResult<DriverDto> Drivers);
